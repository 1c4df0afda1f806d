/*
 * Serializable dataset: a list of character entries, each holding its label, tags, description,
 * size, average colour, texture string, pixel bytes and outline points.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class CharacterDataset
{
    public List<CharacterData> characters = new List<CharacterData>();
}

[Serializable]
public class CharacterData
{
    public string character;
    public string[] tags;
    public string description;
    public int width;
    public int height;
    public Color averageColor;
    public string textureBase64;
    public byte[] pixelData;
    public List<Vector2> outlinePoints;
}
