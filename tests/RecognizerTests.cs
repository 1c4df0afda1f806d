/*
 * These tests drive the recognizer only through Scene: each one opens a scene, optionally with the
 * data file's text, clicks buttons, types into fields, clicks points on the image and presses
 * keys. They then check the recognized lines under Content, the overlays under OCR Canvas, and the
 * JSON written to the data file. Each scene is disposed at the end of its using block, which
 * removes its canvas, host and data folder. Load Image runs before selection and Process checks,
 * because only it shows the image those steps work on.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RecognizerTests
{
    [Fact]
    public void FirstStartWritesTheExamplesAndAStartWithTemplatesLoadsThem()
    {
        // Carries the trimmed dataset out of the first scene, so the second scene starts from a
        // data file instead of writing the examples.
        string twoTemplates;
        using (Scene scene = new Scene())
        {
            CharacterDataset examples = scene.Saved();
            // With no data file, the first start writes 36 examples, letters then digits, each 30
            // by 50 with one byte per pixel (30 * 50 = 1500).
            Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", string.Concat(examples.characters.Select(c => c.character)));
            Assert.All(examples.characters, c => Assert.Equal(new[] { 30, 50, 1500 }, new[] { c.width, c.height, c.pixelData.Length }));
            // Only K and 7 are kept, so the second run has just two templates to choose from.
            examples.characters.RemoveAll(c => c.character != "K" && c.character != "7");
            twoTemplates = JsonUtility.ToJson(examples, true);
        }
        using (Scene scene = new Scene(twoTemplates))
        {
            Assert.Equal(2, scene.Saved().characters.Count);
            scene.Click("Load Image");
            // With only K and 7 to choose from, each of the three lines of five blobs reads as one
            // of them.
            Assert.Equal(new[] { "KKKKK", "77777", "KKKKK" }, scene.Results());
        }
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("{\"characters\": []}")]
    public void DataFileWithoutTemplatesIsReplacedByTheExamples(string dataFile)
    {
        // An unparsable file and a file with an empty list are both treated as having no
        // templates, so the 36 examples replace either one.
        using (Scene scene = new Scene(dataFile))
        {
            Assert.Equal(36, scene.Saved().characters.Count);
        }
    }

    [Fact]
    public void LoadImageRecognizesTheDemoImage()
    {
        using (Scene scene = new Scene())
        {
            scene.Click("Load Image");
            // Each letter forms one blob and each digit two, its top and bottom; the bottoms sit
            // below the other blobs and so make a line of their own.
            Assert.Equal(new[] { "AAAAA", "00000", "AAAAA" }, scene.Results());
            // Each word overlay is named from its prefix and its text, one per line, in the same
            // order as Results.
            Assert.Equal(new[] { "Word_AAAAA", "Word_00000", "Word_AAAAA" }, scene.Overlays("Word_").Select(o => o.name));
            // The fifteen labels reduce to three distinct ones. Each label joins a character with
            // its similarity as a whole percent.
            Assert.Equal(new[] { "A (89%)", "A (93%)", "0 (90%)" },
                scene.Overlays("Character_").Select(o => o.GetComponentInChildren<Text>().text).Distinct());
            // Five blobs on each of three lines gives 15.
            Assert.Equal(15, scene.Overlays("Character_").Length);
            // 512 is the texture width that ClickImage scales screen points by.
            Assert.Equal(512, ((Texture2D)GameObject.Find("Processed Image").GetComponent<RawImage>().texture).width);
        }
    }

    [Fact]
    public void ProcessRecognizesTheCurrentImageWithTheCurrentThreshold()
    {
        using (Scene scene = new Scene())
        {
            scene.Click("Process");
            // Process with no image loaded yet gives no overlays.
            Assert.Empty(scene.Overlays("Character_"));
            scene.Click("Load Image");
            // At 0.91 only the 93% blobs pass; the 89% and 90% ones drop, which leaves one line of
            // five.
            scene.recognizer.similarityThreshold = 0.91f;
            scene.Click("Process");
            Assert.Equal(new[] { "AAAAA" }, scene.Results());
            Assert.Equal(5, scene.Overlays("Character_").Length);
            // Textures of the run before, and of blobs below the threshold, are destroyed.
            int textures = Resources.FindObjectsOfTypeAll<Texture2D>().Length;
            scene.Click("Load Image");
            scene.Click("Process");
            Assert.Equal(textures, Resources.FindObjectsOfTypeAll<Texture2D>().Length);
        }
    }

    [Fact]
    public void EachLineOfTextIsReadByItself()
    {
        CharacterDataset bar = new CharacterDataset();
        // A 10 by 20 template of all ones (200 bytes) acts as a solid bar labelled I.
        bar.characters.Add(new CharacterData { character = "I", width = 10, height = 20, pixelData = Enumerable.Repeat((byte)1, 200).ToArray() });
        using (Scene scene = new Scene(JsonUtility.ToJson(bar, true)))
        {
            Texture2D image = new Texture2D(512, 256);
            image.SetPixels(Enumerable.Repeat(Color.white, 512 * 256).ToArray());
            // Five bars: two with their lower corner at y 150 and three at y 50, set 20 pixels
            // apart on a white 512 by 256 texture.
            foreach (Vector2Int corner in new[] { new Vector2Int(50, 150), new Vector2Int(70, 150), new Vector2Int(50, 50), new Vector2Int(70, 50), new Vector2Int(90, 50) })
            {
                // i % 10 gives the column and i / 10 the row, which fills a 10 by 20 bar.
                for (int i = 0; i < 200; i++) image.SetPixel(corner.x + i % 10, corner.y + i / 10, Color.black);
            }
            // Set before Load Image, so that load reads this texture in place of the demo.
            scene.recognizer.sourceTexture = image;
            scene.Click("Load Image");
            // The upper row (y 150) comes first as "II" and the lower row as "III"; the two rows
            // are never merged into one line.
            Assert.Equal(new[] { "II", "III" }, scene.Results());
        }
    }

    [Fact]
    public void DrawSelectionTurnsScreenClicksIntoTexturePixelsAndOpensTheSavePanel()
    {
        using (Scene scene = new Scene())
        {
            SelectTheFirstLetter(scene);
            // The outline maps the texture points back onto the screen points that were clicked.
            LineRenderer outline = GameObject.Find("Selection Visual").GetComponent<LineRenderer>();
            Assert.Equal(4, outline.positionCount);
            // Position 2 is the third click, which is the last mouse point; the check is to three
            // decimals.
            Assert.Equal(Input.mousePosition.x, outline.GetPosition(2).x, 3);
            Assert.Equal(Input.mousePosition.y, outline.GetPosition(2).y, 3);
            // Three clicks give four positions, because the last repeats the first and closes the
            // outline.
            Assert.Equal(outline.GetPosition(0), outline.GetPosition(3));
            Assert.NotNull(GameObject.Find("Save Panel"));
            Assert.Equal("Draw Selection", GameObject.Find("Draw Selection").GetComponentInChildren<Text>().text);
        }
    }

    [Fact]
    public void EnterWithFewerThanThreePointsIsIgnoredAndTheButtonFinishes()
    {
        using (Scene scene = new Scene())
        {
            scene.Click("Load Image");
            scene.Click("Draw Selection");
            Assert.Equal("Finish Selection", GameObject.Find("Draw Selection").GetComponentInChildren<Text>().text);
            scene.ClickImage(10, 10);
            scene.ClickImage(40, 10);
            // Two points are not enough, so Enter is ignored and the selection stays open; after a
            // third point, the button finishes it.
            scene.Press(KeyCode.KeypadEnter);
            Assert.Null(GameObject.Find("Save Panel"));
            scene.ClickImage(40, 40);
            scene.Click("Draw Selection");
            Assert.NotNull(GameObject.Find("Save Panel"));
        }
    }

    [Fact]
    public void EscapeCancelsTheSelection()
    {
        using (Scene scene = new Scene())
        {
            scene.Click("Load Image");
            scene.Click("Draw Selection");
            scene.ClickImage(10, 10);
            scene.ClickImage(40, 10);
            Assert.NotNull(GameObject.Find("Selection Visual"));
            scene.Press(KeyCode.Escape);
            // Escape drops the points and the outline and ends drawing mode. The later click and
            // Return therefore open no save panel.
            Assert.Null(GameObject.Find("Selection Visual"));
            Assert.Equal("Draw Selection", GameObject.Find("Draw Selection").GetComponentInChildren<Text>().text);
            scene.ClickImage(40, 40);
            scene.Press(KeyCode.Return);
            Assert.Null(GameObject.Find("Save Panel"));
        }
    }

    [Fact]
    public void SaveStoresTheSelectionAsATemplateAndReadsTheImageWithIt()
    {
        using (Scene scene = new Scene())
        {
            SelectTheFirstLetter(scene);
            scene.Type("Character Input", "W");
            // Tags are split on commas and whitespace with empty pieces dropped: "bold, wide  w"
            // becomes bold, wide, w.
            scene.Type("Tags Input", "bold, wide  w");
            scene.Type("Description Input", "wide letter");
            scene.Click("Confirm Save");
            Assert.Null(GameObject.Find("Save Panel"));
            CharacterData saved = scene.Saved().characters.Last();
            Assert.Equal(37, scene.Saved().characters.Count);
            Assert.Equal("W", saved.character);
            Assert.Equal(new[] { "bold", "wide", "w" }, saved.tags);
            Assert.Equal("wide letter", saved.description);
            // The box runs from x 50 to 79 and y 117 to 149, which is 30 by 33, with one byte per
            // pixel.
            Assert.Equal(new[] { 30, 33, 30 * 33 }, new[] { saved.width, saved.height, saved.pixelData.Length });
            // The first click, at the box's corner, is stored relative to the box as (0, 0).
            Assert.Contains(new Vector2(0, 0), saved.outlinePoints);
            Assert.InRange(saved.averageColor.r, 0.3f, 0.99f);
            Texture2D png = new Texture2D(1, 1);
            // textureBase64 holds image bytes that LoadImage decodes back to the box's 30 by 33
            // size.
            png.LoadImage(Convert.FromBase64String(saved.textureBase64));
            Assert.Equal(new[] { 30, 33 }, new[] { png.width, png.height });
            // The new template fits the letters exactly and the digits' tops better than the examples do.
            Assert.Equal(new[] { "WWWWW", "WWWWW", "AAAAA" }, scene.Results());
        }
    }

    [Fact]
    public void EmptyCharacterFieldIsSavedAsQuestionMark()
    {
        using (Scene scene = new Scene())
        {
            SelectTheFirstLetter(scene);
            scene.Click("Confirm Save");
            // An empty character field is saved as "?" instead of an empty label.
            Assert.Equal("?", scene.Saved().characters.Last().character);
        }
    }

    [Fact]
    public void CancelClosesThePanelAndSavesNothing()
    {
        using (Scene scene = new Scene())
        {
            SelectTheFirstLetter(scene);
            scene.Type("Character Input", "W");
            scene.Click("Cancel Save");
            Assert.Null(GameObject.Find("Save Panel"));
            Assert.Null(GameObject.Find("Selection Visual"));
            // Cancel leaves the 36 examples untouched, so the results match the plain demo run.
            Assert.Equal(36, scene.Saved().characters.Count);
            Assert.Equal(new[] { "AAAAA", "00000", "AAAAA" }, scene.Results());
        }
    }

    [Fact]
    public void SearchShowsOnlyTheWordsThatContainTheText()
    {
        using (Scene scene = new Scene())
        {
            scene.Click("Load Image");
            GameObject[] words = scene.Overlays("Word_");
            scene.Type("Search Field", "a");
            // Lowercase "a" shows the two AAAAA words, so the match ignores case.
            Assert.Equal(new[] { true, false, true }, words.Select(o => o.activeSelf));
            scene.Type("Search Field", "00");
            Assert.Equal(new[] { false, true, false }, words.Select(o => o.activeSelf));
            // An empty search shows every word again.
            scene.Type("Search Field", "");
            Assert.Equal(new[] { true, true, true }, words.Select(o => o.activeSelf));
        }
    }

    // The first letter's blob covers texture pixels x 50 to 79 and y 117 to 149.
    private static void SelectTheFirstLetter(Scene scene)
    {
        scene.Click("Load Image");
        scene.Click("Draw Selection");
        // The points fall a fraction inside pixels 50 and 80 across and 117 and 150 up. The box
        // therefore ends before 80 and 150, which gives 30 by 33.
        scene.ClickImage(50.3f, 117.3f);
        scene.ClickImage(80.6f, 117.3f);
        scene.ClickImage(80.6f, 150.6f);
        // Return with three points finishes the selection and opens the save panel.
        scene.Press(KeyCode.Return);
    }
}
