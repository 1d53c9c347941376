// Stand-in for the Unity UI package (UnityEngine.UI): an Image holds its sprite and colour.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
