// Stand-in for TextMeshPro's UI text component (TMPro.TextMeshProUGUI).
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;
        public Color color = Color.white;
    }
}
