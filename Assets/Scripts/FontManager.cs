using UnityEngine;

/// <summary>
/// Writes strings into text meshes. A (file, string) pair or a StringID is looked up in the string
/// table first. The WithSize forms break the text at spaces so that no line is wider than the given
/// width in world units, measured on the mesh itself. The game ships one font, so the font and style
/// numbers leave the mesh's own font as it is.
/// </summary>
public class FontManager
{
    public static FontManager Instance;

    public FontManager()
    {
        Instance = this;
    }

    public void RenderTextMesh(TextMesh target, int id0, int id1, int font, int style = 0)
    {
        RenderTextMesh(target, StringsHelper.Create(id0, id1).GetString(), font, style);
    }

    public void RenderTextMesh(TextMesh target, StringID id)
    {
        RenderTextMesh(target, StringsHelper.Create(id, null).GetString());
    }

    public void RenderTextMesh(TextMesh target, string text, int font = 0, int style = 0)
    {
        target.text = text;
    }

    public void RenderTextMeshWithSize(TextMesh target, int id0, int id1, float width)
    {
        Wrap(target, StringsHelper.Create(id0, id1).GetString(), width);
    }

    public void RenderTextMeshWithSize(TextMesh target, StringID id, float width, int font, int style)
    {
        Wrap(target, StringsHelper.Create(id, null).GetString(), width);
    }

    /// <summary>
    /// Line breaks already in the text are kept. A single word wider than the width gets a line of
    /// its own.
    /// </summary>
    private void Wrap(TextMesh target, string text, float width)
    {
        string result = "";
        foreach (string paragraph in text.Split('\n'))
        {
            string line = "";
            foreach (string word in paragraph.Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                target.text = candidate;
                if (line.Length > 0 && target.renderer.bounds.size.x > width)
                {
                    result += line + "\n";
                    line = word;
                }
                else
                    line = candidate;
            }
            result += line + "\n";
        }
        target.text = result.Substring(0, result.Length - 1);
    }
}
