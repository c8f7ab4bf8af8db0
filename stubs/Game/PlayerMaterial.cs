// Stand-in for the game's PlayerMaterial: marks an avatar mesh with its cosmetic slot.
using UnityEngine;

public partial class PlayerMaterial : MonoBehaviour
{
    public SemiFunc.CosmeticType cosmeticType;
}
