// Stand-in for the game's ItemWalkieBox: a boxed radio pair that unpacks into walkie-talkies outside the shop.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemWalkieBox : MonoBehaviour
{
    public GameObject walkieTalkiePrefab;

    void Start() { if (!SemiFunc.RunIsShop()) OutOfStore(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OutOfStore()
    {
        for (int i = 0; i < 2; i++) Instantiate(walkieTalkiePrefab, transform.position + transform.right * (i - .5f) * .4f, transform.rotation);
        Destroy(gameObject);
    }
}
