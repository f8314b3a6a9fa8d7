/*
 * Pushes translated text into whichever of a TextMesh and a RallanorTextMesh Awake finds on the
 * same object.
 */
using UnityEngine;

public class LocalizedTextMesh : LocalizedTextBehaviour
{
    protected TextMesh textMesh;
    protected RallanorTextMesh rallanorTextMesh;

    protected void Awake()
    {
        textMesh = GetComponent<TextMesh>();
        rallanorTextMesh = GetComponent<RallanorTextMesh>();
    }

    protected override void LocalizedTextUpdate(string newText)
    {
        if (textMesh != null)
            textMesh.text = newText;

        // The mesh is rebuilt only when the text actually changed, since the base class calls this
        // on every language change.
        if (rallanorTextMesh != null && rallanorTextMesh.text.CompareTo(newText) != 0)
        {
            rallanorTextMesh.text = newText;
            rallanorTextMesh.RegenerateMesh();
        }
    }
}
