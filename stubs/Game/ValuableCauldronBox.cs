// Stand-in for the game's ValuableCauldronBox: the Wizard Cauldron Box valuable and its box shell.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ValuableCauldronBox : MonoBehaviour
{
    public GameObject box;
    public ValuableObject valuableObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        valuableObject = GetComponent<ValuableObject>();
        if (!box) box = transform.Find("Object/Mesh (Box)")?.gameObject;
    }
}
