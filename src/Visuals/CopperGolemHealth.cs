/*
 * Turns an enemy's health into a stage from 0 to 3 and shares it across a Photon room. For
 * attaches once per EnemyHealth and hooks its death event. The master client recomputes the stage
 * every frame in Publish and writes it to a room custom property only when it changes, while other
 * clients read that property through Stage. The spawn patch clears the death state for enemies
 * that carry EnemyValuableThrower.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;

namespace BribeZa.Visuals
{
    internal sealed class CopperGolemHealth : MonoBehaviour
    {
        internal static CopperGolemHealth For(EnemyHealth health)
        {
            CopperGolemHealth result = health.GetComponent<CopperGolemHealth>();
            if (result) {
                return result;
            }
            result = health.gameObject.AddComponent<CopperGolemHealth>();
            result.health = health;
            result.view = health.GetComponent<PhotonView>();
            health.onDeathStart.AddListener(result.Dying);
            return result;
        }
        internal static int StageForHealth(int current, int maximum)
        {
            // Compares four times the health against multiples of the maximum in long arithmetic,
            // so quarters need no division and the product cannot overflow. For example, 50 of 100
            // gives 200, which is not above 300 or 200 but is above 100, so the stage is 2; 100 of
            // 100 gives stage 0, and 0 gives stage 3.
            long fourTimesHealth = Math.Max(0, current) * 4L;
            long divisor = Math.Max(1, maximum);
            return fourTimesHealth > divisor * 3 ? 0 : fourTimesHealth > divisor * 2 ? 1 : fourTimesHealth > divisor ? 2 : 3;
        }
        internal int Stage
        {
            get {
                if (dead) {
                    return 3;
                }
                // The host, or a single-player game, computes the stage directly. Other clients
                // rely on the published value and fall back to 0 when it is missing or outside 0
                // to 3.
                if (!GameManager.Multiplayer() || PhotonNetwork.IsMasterClient) {
                    return StageForHealth(Current(health), health.health);
                }
                EnsureKey();
                object value = roomKey == null ? null : PhotonNetwork.CurrentRoom?.CustomProperties[roomKey];
                return value is int stage && stage >= 0 && stage <= 3 ? stage : 0;
            }
        }
        private static readonly AccessTools.FieldRef<EnemyHealth, int> Current = AccessTools.FieldRefAccess<EnemyHealth, int>("healthCurrent");

        private EnemyHealth health;
        private PhotonView view;
        private Room publishedRoom;
        private string roomKey;
        private bool dead;
        private int publishedStage = -1;

        private void Update() { Publish(); }
        private void Dying() { dead = true; Publish(); }
        internal void ResetForSpawn() { dead = false; publishedStage = -1; Publish(); }
        private void EnsureKey()
        {
            // The key needs an assigned view ID. Until then it stays null, Publish does nothing
            // and clients see stage 0.
            if (roomKey == null && view && view.ViewID > 0) {
                roomKey = "voyager.repo.bribeza:copper-health:" + view.ViewID;
            }
        }
        private void Publish()
        {
            // Outside a multiplayer room, or on a non-master client, the published marker is
            // dropped so the next master-side call writes again.
            if (!health || !GameManager.Multiplayer() || !PhotonNetwork.IsMasterClient || !PhotonNetwork.InRoom) {
                publishedStage = -1;
                return;
            }
            EnsureKey();
            Room room = PhotonNetwork.CurrentRoom;
            if (roomKey == null || room == null) {
                return;
            }
            int stage = dead ? 3 : StageForHealth(Current(health), health.health);
            // Skips the write when this room already holds this stage; a publishedStage of -1
            // forces the next write.
            if (room == publishedRoom && stage == publishedStage) {
                return;
            }
            // The second table is passed as Photon's expected properties, so the write is
            // conditional. The published state is recorded only when the call returns true;
            // otherwise the next frame retries.
            if (room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { [roomKey] = stage },
                new ExitGames.Client.Photon.Hashtable { { (byte)248, PhotonNetwork.LocalPlayer.ActorNumber } }, null)) {
                publishedRoom = room; publishedStage = stage;
            }
        }
        private void OnDestroy()
        {
            if (health) { health.onDeathStart.RemoveListener(Dying); }
            // Clears the key only from the master client, and only in the room that received the
            // publication.
            if (roomKey != null && PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom == publishedRoom) {
                publishedRoom.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { [roomKey] = null },
                    new ExitGames.Client.Photon.Hashtable { { (byte)248, PhotonNetwork.LocalPlayer.ActorNumber } }, null);
            }
        }
    }

    [HarmonyPatch(typeof(EnemyHealth), "OnSpawn")]
    internal static class CopperGolemHealthSpawn
    {
        private static void Postfix(EnemyHealth __instance)
        {
            if (__instance.GetComponent<EnemyValuableThrower>()) {
                CopperGolemHealth.For(__instance).ResetForSpawn();
            }
        }
    }
}
