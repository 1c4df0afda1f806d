using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What a scene and a player would give the recognizer: a data folder of its own, one GameObject
/// holding the script, frames, and the script's own UI found by name.
/// </summary>
public sealed class Scene : IDisposable
{
    public readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public readonly GameObject host = new GameObject("Recognizer");
    public readonly CharacterRecognitionSystem recognizer;

    public Scene(string dataFile = null)
    {
        Directory.CreateDirectory(dataFolder);
        if (dataFile != null) File.WriteAllText(DataFile, dataFile);
        Application.persistentDataPath = dataFolder;
        recognizer = host.AddComponent<CharacterRecognitionSystem>();
        Player.Frame();
    }

    public string DataFile { get { return Path.Combine(dataFolder, "character_data.json"); } }

    public CharacterDataset Saved()
    {
        return JsonUtility.FromJson<CharacterDataset>(File.ReadAllText(DataFile));
    }

    public void Click(string buttonName)
    {
        Player.Click(GameObject.Find(buttonName).GetComponent<Button>());
        Player.Frame();
    }

    public void Type(string fieldName, string text)
    {
        GameObject.Find(fieldName).GetComponent<InputField>().text = text;
        Player.Frame();
    }

    // A left click at a texture pixel of the shown image, given as the screen point over it.
    public void ClickImage(float textureX, float textureY)
    {
        Rect image = GameObject.Find("Source Image").GetComponent<RectTransform>().screenRect;
        Player.MouseDown(new Vector3(image.x + textureX / 512 * image.width, image.y + textureY / 256 * image.height, 0));
        Player.Frame();
    }

    public void Press(KeyCode key)
    {
        Player.KeyDown(key);
        Player.Frame();
    }

    public string[] Results()
    {
        return Children("Content").Select(o => o.GetComponent<Text>().text).ToArray();
    }

    public GameObject[] Overlays(string prefix)
    {
        return Children("OCR Canvas").Where(o => o.name.StartsWith(prefix)).ToArray();
    }

    public static GameObject[] Children(string parentName)
    {
        return GameObject.Find(parentName).transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
    }

    public void Dispose()
    {
        for (GameObject left; (left = GameObject.Find("OCR Canvas") ?? GameObject.Find("Event System")) != null; )
        {
            UnityEngine.Object.Destroy(left);
        }
        UnityEngine.Object.Destroy(host);
        Directory.Delete(dataFolder, true);
    }
}
