// Stand-in for the Unity engine: what the host shows as the "screen", the visible UI texts in hierarchy order.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class UiDump
    {
        /// <summary>
        /// The text of every enabled UI.Text and TMP_Text whose object is active in the hierarchy, with
        /// non-empty text and a colour alpha above 0, not under a CanvasGroup with alpha 0 nor under a
        /// disabled Canvas. Roots in creation order, then depth first through children in sibling order.
        /// </summary>
        internal static List<string> VisibleTexts()
        {
            var result = new List<string>();
            foreach (GameObject go in GameObject.AllObjects.ToArray())
            {
                if (go == null || go.transform == null || go.transform.parent != null) continue;
                Visit(go.transform, result);
            }
            return result;
        }

        private static void Visit(Transform t, List<string> result)
        {
            GameObject go = t.gameObject;
            if (go == null || !go.activeInHierarchy) return;

            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0f) return;
            Canvas canvas = go.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled) return;

            UI.Text text = go.GetComponent<UI.Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && text.color.a > 0f)
                result.Add(text.text);
            TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
            if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text) && tmp.color.a > 0f)
                result.Add(tmp.text);

            foreach (Transform child in t.Children.ToArray())
                Visit(child, result);
        }
    }
}
