// Stand-in for the engine's UI graphics (UnityEngine.UI), not the engine: they hold their data; nothing is drawn.
namespace UnityEngine.UI
{
    public partial class Graphic : EventSystems.UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic { }

    public partial class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value; } }
    }
}
