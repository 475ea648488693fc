/*
 * ScriptableObject holding an icon, a title, text sections with link fields, and a layout flag.
 */
#pragma warning disable 0649
using System;
using UnityEngine;

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
#pragma warning restore 0649
