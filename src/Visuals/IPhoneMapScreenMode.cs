namespace BribeZa.Visuals;

/// <summary>
/// What the phone screen shows. The device picks Map, Shop, Lobby or Waiting; the screen keeps the
/// floor and counter readout in Wrist mode and drops the feed and vitals in Remote mode, so those two
/// name the same states as Map and Waiting.
/// </summary>
internal enum IPhoneMapScreenMode
{
    Map,
    Shop,
    Lobby,
    Waiting,
    Wrist = Map,
    Remote = Waiting,
}
