/*
 * Stores one note string through saveMyNote; HideInInspector keeps the field out of the default
 * Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class InspectorStickyNotes : MonoBehaviour
{
    [HideInInspector]
    public string theSavedNote = null;


    public void saveMyNote(string note)
    {
        theSavedNote = note;
    }
}
