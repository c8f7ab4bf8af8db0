// Stand-in for the game's MenuSliderMicrophone: the microphone level bar beside a slider.
using UnityEngine;
using UnityEngine.UI;

public partial class MenuSliderMicrophone : MonoBehaviour
{
    public RawImage micLevelBar;
}
