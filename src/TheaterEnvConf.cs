/*
 * Defines an editor-created asset holding a thumbnail, a title and a description edited in a 3 to
 * 10 line text box.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TheaterEnvConf", menuName = "TheaterEnvConf", order = 1)]
public class TheaterEnvConf : ScriptableObject
{

    public Sprite Thumbnail;
    public string Title;

    [TextArea(3, 10)]
    public string Description;
}
