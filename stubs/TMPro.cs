// Stand-in for the TextMeshPro package (TMPro): a dropdown keeps its options, value and
// interactable state.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options { get; } = new List<OptionData>();
        public int value { get; set; }
        public bool interactable { get; set; } = true;

        public void ClearOptions() => options.Clear();

        public void AddOptions(List<string> texts)
        {
            foreach (string text in texts) options.Add(new OptionData(text));
        }

        public void RefreshShownValue() { }
    }
}
