// Stand-in for the engine's UI graphics (Graphic, Image, RawImage): plain stored colour, material, sprite, texture and uvRect; nothing is drawn.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract partial class Graphic : MonoBehaviour
{
    static Material s_Default;
    public static Material defaultGraphicMaterial => s_Default ? s_Default : s_Default = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

    protected Color m_Color = Color.white;
    protected Material m_Material;

    public virtual Color color { get => m_Color; set => m_Color = value; }
    public virtual Material material { get => m_Material ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
    public RectTransform rectTransform => transform as RectTransform;
}

public partial class Image : Graphic
{
    public Sprite sprite;
}

public partial class RawImage : Graphic
{
    public Texture texture;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}
