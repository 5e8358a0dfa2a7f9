// Stand-in for the TextMesh Pro plug-in (namespace TMPro): text components as data, with a simple size estimate.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
        Right = 516,
    }

    public enum TextWrappingModes
    {
        Normal = 1,
    }

    /// <summary>Base of the TextMesh Pro text components; draws nothing.</summary>
    public abstract class TMP_Text : Graphic
    {
        private string _text = "";
        private Color32 _outlineColor = new Color(0f, 0f, 0f, 1f);
        private Material _fontMaterial;

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }

        public override Color color
        {
            get { return base.color; }
            set { base.color = value; }
        }

        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool richText { get; set; } = true;
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Color32 outlineColor
        {
            get { return _outlineColor; }
            set { _outlineColor = value; }
        }
        public float outlineWidth { get; set; }

        public Material fontSharedMaterial { get; set; }

        /// <summary>This text's own material instance (TextMesh Pro's distance-field shader), made on first use.</summary>
        public Material fontMaterial
        {
            get
            {
                if (_fontMaterial == null)
                {
                    Shader shader = Shader.Find("TextMeshPro/Distance Field");
                    shader.Properties.Add(ShaderUtilities.ID_FaceDilate);
                    shader.Properties.Add(ShaderUtilities.ID_OutlineColor);
                    shader.Properties.Add(ShaderUtilities.ID_OutlineWidth);
                    shader.Properties.Add(ShaderUtilities.ID_UnderlayColor);
                    _fontMaterial = new Material(shader);
                }
                return _fontMaterial;
            }
            set { _fontMaterial = value; }
        }

        public new RectTransform rectTransform => base.rectTransform;

        public new Transform transform => base.transform;

        /// <summary>
        /// An estimate, no font metrics: each character is fontSize * 0.5 wide; a line is fontSize * 1.2
        /// high plus lineSpacing (in hundredths of the font size); each line break also adds
        /// paragraphSpacing (same unit). A width above 0 wraps lines to it; the width returned is the
        /// widest line, at most that width.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            float charWidth = fontSize * 0.5f;
            float widest = 0f;
            int lineCount = 0;
            foreach (string line in lines)
            {
                float lineWidth = line.Length * charWidth;
                int rows = 1;
                if (width > 0f && lineWidth > width)
                {
                    rows = (int)Math.Ceiling(lineWidth / width);
                    lineWidth = width;
                }
                widest = Math.Max(widest, lineWidth);
                lineCount += rows;
            }
            float preferredHeight = lineCount * fontSize * 1.2f
                + (lineCount - 1) * lineSpacing * fontSize * 0.01f
                + (lines.Length - 1) * paragraphSpacing * fontSize * 0.01f;
            return new Vector2(widest, preferredHeight);
        }
    }

    /// <summary>A text placed in the world (not on a canvas).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    /// <summary>A text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
    }

    /// <summary>Material property ids of the TextMesh Pro shaders.</summary>
    public static class ShaderUtilities
    {
        public static int ID_FaceDilate = 1001;
        public static int ID_OutlineColor = 1002;
        public static int ID_OutlineWidth = 1003;
        public static int ID_UnderlayColor = 1004;
    }
}
