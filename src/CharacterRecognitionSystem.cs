/*
 * Builds a runtime screen that turns an image into black and white, splits its dark pixels into
 * connected blobs, matches each blob against stored bitmap templates, and groups the matches into
 * words. Awake sets the data path, loads the JSON template set, builds every UI object, and seeds
 * 36 example templates when the set is empty. Start or the Load Image button makes a CPU-readable
 * working copy and calls ProcessImage, which runs ConvertToBinary, FindConnectedComponents,
 * CalculateSimilarity against each template, GroupCharactersIntoWords and UpdateResultsDisplay in
 * that order. A polygon drawn with the mouse in Update is reduced to a box by FinishSelection, and
 * OnConfirmSave turns that box into a new template, saves the set and reprocesses. The working and
 * binary textures, the recognized lists and the dataset are shared by all of these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;

/// <summary>
/// The component builds all of its own UI in Awake, so it needs only to be attached to an object;
/// sourceTexture may be left empty, in which case Load Image draws a demo image.
/// </summary>
public class CharacterRecognitionSystem : MonoBehaviour
{
    [Header("References")]
    public Texture2D sourceTexture;
    /// <summary>
    /// Every private UI reference here is created and assigned in CreateUI during Awake, so it is
    /// set before Start, Update or any button callback reads it.
    /// </summary>
    private Canvas mainCanvas;
    private RawImage displayImage;
    private RawImage processedImage;
    private InputField searchField;
    private GameObject resultsContent;
    private ScrollRect resultsScrollRect;
    private GameObject savePanel;
    private InputField characterInputField;
    private InputField tagsInputField;
    private InputField descriptionInputField;
    private Button confirmSaveButton;
    private Button cancelSaveButton;
    private Button loadImageButton;
    private Button processButton;
    private Button drawSelectionButton;
    
    /// <summary>
    /// workingTexture is the readable copy that is shown on the left and read by both recognition
    /// and template capture; binaryTexture is its black-and-white form, replaced on every
    /// ProcessImage.
    /// </summary>
    private Texture2D workingTexture;
    private Texture2D binaryTexture;
    /// <summary>
    /// While this flag is set, Update turns clicks into polygon vertices; selectionPoints holds
    /// those vertices in texture pixel coordinates, not screen or UI coordinates.
    /// </summary>
    private bool isDrawingSelection = false;
    /// <summary>
    /// Bounding box of the finished polygon in texture pixels, written by FinishSelection and read
    /// by OnConfirmSave.
    /// </summary>
    private Rect currentSelectionRect;
    private List<Vector2> selectionPoints = new List<Vector2>();
    /// <summary>
    /// Holds the LineRenderer that draws the polygon; it is hidden until at least two points exist.
    /// </summary>
    private GameObject selectionVisual;
    
    [Header("Recognition Settings")]
    [Range(0.1f, 1f)]
    public float similarityThreshold = 0.75f;
    [Range(1, 50)]
    public int proximityThreshold = 20;
    [Range(0.1f, 1f)]
    public float binaryThreshold = 0.5f;
    
    // Data storage
    private CharacterDataset dataset = new CharacterDataset();
    /// <summary>
    /// Full path of the JSON template file; it is set in Awake before LoadDataset reads it.
    /// </summary>
    private string dataPath;
    
    // Recognized results
    private List<RecognizedCharacter> recognizedCharacters = new List<RecognizedCharacter>();
    /// <summary>
    /// Words are rebuilt from recognizedCharacters on each pass, and their character lists refer to
    /// the same objects held in recognizedCharacters.
    /// </summary>
    private List<RecognizedWord> recognizedWords = new List<RecognizedWord>();
    
    /// <summary>
    /// Bounds are in binary-texture pixels with the origin at the bottom left; texture is the blob
    /// crop this object owns, and it is destroyed by ClearRecognizedCharacters.
    /// </summary>
    [Serializable]
    public class RecognizedCharacter
    {
        public Rect bounds;
        public string character;
        public float confidence;
        public Texture2D texture;
        public GameObject uiElement;
    }
    
    /// <summary>
    /// characters holds the same RecognizedCharacter objects as recognizedCharacters, so the word
    /// owns only its own overlay object, not the character textures.
    /// </summary>
    [Serializable]
    public class RecognizedWord
    {
        public Rect bounds;
        public string word;
        public List<RecognizedCharacter> characters = new List<RecognizedCharacter>();
        public GameObject uiElement;
    }
    
    /// <summary>
    /// x and y first hold the seed pixel and are then overwritten with the lower-left corner of the
    /// bounding box; pixels lists every pixel reached by the flood fill.
    /// </summary>
    private class BlobInfo
    {
        public int x;
        public int y;
        public int width;
        public int height;
        public List<Vector2Int> pixels = new List<Vector2Int>();
    }
    
    /// <summary>
    /// dataPath must be set before LoadDataset. The empty check runs after loading, so example
    /// templates are added only when no file exists, the load failed, or the file held no
    /// characters; CreateExampleData then writes the file.
    /// </summary>
    private void Awake()
    {
        dataPath = Application.persistentDataPath + "/character_data.json";
        LoadDataset();
        CreateUI();
        
        // Create some example data if dataset is empty
        if (dataset.characters.Count == 0)
        {
            CreateExampleData();
        }
    }
    
    private void Start()
    {
        // Without an inspector texture nothing is shown until Load Image is pressed.
        if (sourceTexture != null)
        {
            // The working copy is created with the same size as the source, and CopyPixels fills
            // it with pixels that the CPU can read.
            workingTexture = new Texture2D(sourceTexture.width, sourceTexture.height);
            CopyPixels(sourceTexture, workingTexture);
            // The RawImage shows the working copy, not the source, so later edits and reads all
            // use the same readable pixels.
            displayImage.texture = workingTexture;
            ProcessImage();
        }
    }
    
    private void Update()
    {
        // Input is read only in selection mode; clicks at any other time fall through to the
        // normal UI.
        if (isDrawingSelection)
        {
            // A click adds one polygon vertex, unless it is on the button that starts and finishes
            // the selection. The early return stops the same frame from also handling Enter or
            // Escape after the click.
            if (Input.GetMouseButtonDown(0) &&
                !RectTransformUtility.RectangleContainsScreenPoint(drawSelectionButton.GetComponent<RectTransform>(), Input.mousePosition, null))
            {
                Vector2 localPoint;
                // A null camera is what an overlay canvas needs here; the result is measured from
                // the image's pivot, which is centred by default.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(displayImage.rectTransform, Input.mousePosition, null, out localPoint);
                
                // Convert centered local coordinates to texture pixel coordinates
                localPoint.x += displayImage.rectTransform.sizeDelta.x / 2;
                localPoint.y += displayImage.rectTransform.sizeDelta.y / 2;
                localPoint.x = localPoint.x / displayImage.rectTransform.sizeDelta.x * workingTexture.width;
                localPoint.y = localPoint.y / displayImage.rectTransform.sizeDelta.y * workingTexture.height;
                
                selectionPoints.Add(localPoint);
                UpdateSelectionVisual();
                return;
            }
            
            // Enter with fewer than three points does nothing, and selection mode stays on; Escape
            // is only checked on frames where Enter was not pressed.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (selectionPoints.Count >= 3)
                {
                    FinishSelection();
                    return;
                }
            }
            else if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelSelection();
            }
        }
    }
    
    /// <summary>
    /// Panels, images, buttons, the search field, the results list, the hidden save dialog and the
    /// selection line are all built here with sizes taken from the screen size at startup.
    /// </summary>
    private void CreateUI()
    {
        // Create Canvas
        GameObject canvasObj = new GameObject("OCR Canvas");
        mainCanvas = canvasObj.AddComponent<Canvas>();
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        
        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasObj.AddComponent<GraphicRaycaster>();
        
        // Create Event System if needed
        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            GameObject eventSystem = new GameObject("Event System");
            eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystem.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        }
        
        // Create main panel
        GameObject mainPanel = CreatePanel("Main Panel", mainCanvas.transform, new Vector2(0, 0), new Vector2(Screen.width, Screen.height));
        
        // Create image displays
        GameObject displayPanel = CreatePanel("Display Panel", mainPanel.transform, new Vector2(0, 0), new Vector2(Screen.width * 0.7f, Screen.height * 0.7f));
        // Setting anchors and zero offsets makes the panel stretch over the left 70 percent and
        // top 70 percent of its parent, replacing the size passed to CreatePanel.
        displayPanel.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.3f);
        displayPanel.GetComponent<RectTransform>().anchorMax = new Vector2(0.7f, 1);
        displayPanel.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        displayPanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        
        // The two images sit side by side, 17.5 percent of screen width to the left and right of
        // the panel centre: the source on the left and the black-and-white result on the right.
        GameObject sourceImageObj = CreateImage("Source Image", displayPanel.transform, new Vector2(-Screen.width * 0.175f, 0), new Vector2(Screen.width * 0.3f, Screen.height * 0.6f));
        displayImage = sourceImageObj.GetComponent<RawImage>();
        displayImage.color = Color.white;
        
        GameObject processedImageObj = CreateImage("Processed Image", displayPanel.transform, new Vector2(Screen.width * 0.175f, 0), new Vector2(Screen.width * 0.3f, Screen.height * 0.6f));
        processedImage = processedImageObj.GetComponent<RawImage>();
        processedImage.color = Color.white;
        
        // Create control panel (right side)
        GameObject controlPanel = CreatePanel("Control Panel", mainPanel.transform, 
            new Vector2(Screen.width * 0.85f, Screen.height * 0.5f), 
            new Vector2(Screen.width * 0.3f, Screen.height));
        // Stretches the control panel over the right 30 percent of the screen at full height.
        controlPanel.GetComponent<RectTransform>().anchorMin = new Vector2(0.7f, 0);
        controlPanel.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
        controlPanel.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        controlPanel.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        
        // Add buttons to control panel
        float buttonHeight = 60;
        float spacing = 20;
        // Controls are stacked downward from near the top of the centred panel. On a
        // 1080-pixel-high screen the Y values are 480, 400, 320 and 240 for the three buttons and
        // the search field.
        float currentY = Screen.height * 0.5f - buttonHeight;
        
        // Load Image button
        loadImageButton = CreateButton("Load Image", controlPanel.transform, 
            new Vector2(0, currentY), 
            new Vector2(Screen.width * 0.25f, buttonHeight), 
            "Load Image", 
            OnLoadImageClicked);
        currentY -= (buttonHeight + spacing);
        
        // Process button
        processButton = CreateButton("Process", controlPanel.transform, 
            new Vector2(0, currentY), 
            new Vector2(Screen.width * 0.25f, buttonHeight), 
            "Process Image", 
            ProcessImage);
        currentY -= (buttonHeight + spacing);
        
        // Draw Selection button
        drawSelectionButton = CreateButton("Draw Selection", controlPanel.transform, 
            new Vector2(0, currentY), 
            new Vector2(Screen.width * 0.25f, buttonHeight), 
            "Draw Selection", 
            ToggleDrawSelection);
        currentY -= (buttonHeight + spacing);
        
        // Search field
        GameObject searchFieldObj = new GameObject("Search Field");
        // The search field is built inline rather than through CreateInputField, with a larger
        // font, a grey background and a fixed placeholder.
        searchFieldObj.transform.SetParent(controlPanel.transform);
        RectTransform searchRect = searchFieldObj.AddComponent<RectTransform>();
        searchRect.sizeDelta = new Vector2(Screen.width * 0.25f, buttonHeight);
        searchRect.anchoredPosition = new Vector2(0, currentY);
        searchField = searchFieldObj.AddComponent<InputField>();
        searchField.targetGraphic = searchFieldObj.AddComponent<Image>();
        searchField.targetGraphic.color = new Color(0.9f, 0.9f, 0.9f);
        
        // Add text components
        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(searchFieldObj.transform);
        Text text = textObj.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = 24;
        text.color = Color.black;
        text.alignment = TextAnchor.MiddleLeft;
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = new Vector2(0, 0);
        textRect.anchorMax = new Vector2(1, 1);
        textRect.offsetMin = new Vector2(10, 5);
        textRect.offsetMax = new Vector2(-10, -5);
        
        searchField.textComponent = text;
        
        GameObject placeholderObj = new GameObject("Placeholder");
        placeholderObj.transform.SetParent(searchFieldObj.transform);
        Text placeholderText = placeholderObj.AddComponent<Text>();
        placeholderText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        placeholderText.fontSize = 24;
        placeholderText.color = new Color(0.5f, 0.5f, 0.5f);
        placeholderText.text = "Search...";
        placeholderText.alignment = TextAnchor.MiddleLeft;
        RectTransform placeholderRect = placeholderObj.GetComponent<RectTransform>();
        placeholderRect.anchorMin = new Vector2(0, 0);
        placeholderRect.anchorMax = new Vector2(1, 1);
        placeholderRect.offsetMin = new Vector2(10, 5);
        placeholderRect.offsetMax = new Vector2(-10, -5);
        
        searchField.placeholder = placeholderText;
        
        // The filter reruns on every keystroke, not only when editing ends.
        searchField.onValueChanged.AddListener(OnSearchChanged);
        currentY -= (buttonHeight + spacing);
        
        // Results panel
        GameObject resultsPanelObj = new GameObject("Results Panel");
        // The results list fills the bottom 30 percent of the left 70 percent of the screen, below
        // the image panel.
        resultsPanelObj.transform.SetParent(mainPanel.transform);
        RectTransform resultsRect = resultsPanelObj.AddComponent<RectTransform>();
        resultsRect.anchorMin = new Vector2(0, 0);
        resultsRect.anchorMax = new Vector2(0.7f, 0.3f);
        resultsRect.offsetMin = Vector2.zero;
        resultsRect.offsetMax = Vector2.zero;
        
        Image resultsBg = resultsPanelObj.AddComponent<Image>();
        resultsBg.color = new Color(0.2f, 0.2f, 0.2f, 0.8f);
        
        // The content rect starts stretched inside the scroll view with a 10-pixel inset;
        // UpdateResultsDisplay later sets its height from the number of words.
        resultsScrollRect = resultsPanelObj.AddComponent<ScrollRect>();
        GameObject contentObj = new GameObject("Content");
        contentObj.transform.SetParent(resultsPanelObj.transform);
        RectTransform contentRect = contentObj.AddComponent<RectTransform>();
        contentRect.anchorMin = Vector2.zero;
        contentRect.anchorMax = Vector2.one;
        contentRect.offsetMin = new Vector2(10, 10);
        contentRect.offsetMax = new Vector2(-10, -10);
        resultsScrollRect.content = contentRect;
        resultsScrollRect.horizontal = false;
        resultsScrollRect.vertical = true;
        
        resultsContent = contentObj;
        
        // Save panel (initially hidden)
        savePanel = CreatePanel("Save Panel", mainCanvas.transform, new Vector2(0, 0), new Vector2(400, 300));
        // The save dialog is a direct child of the canvas, so it appears centred on top of
        // everything; it stays hidden until FinishSelection shows it.
        savePanel.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f, 0.9f);
        savePanel.SetActive(false);
        
        // Title
        GameObject titleObj = new GameObject("Title");
        titleObj.transform.SetParent(savePanel.transform);
        Text titleText = titleObj.AddComponent<Text>();
        titleText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        titleText.fontSize = 24;
        titleText.text = "Save Character Data";
        titleText.alignment = TextAnchor.MiddleCenter;
        titleText.color = Color.white;
        RectTransform titleRect = titleObj.GetComponent<RectTransform>();
        titleRect.anchoredPosition = new Vector2(0, 120);
        titleRect.sizeDelta = new Vector2(380, 40);
        
        // Input fields
        characterInputField = CreateInputField("Character Input", savePanel.transform, 
            new Vector2(0, 70), new Vector2(380, 40), "Character");
        
        tagsInputField = CreateInputField("Tags Input", savePanel.transform, 
            new Vector2(0, 20), new Vector2(380, 40), "Tags (comma separated)");
        
        descriptionInputField = CreateInputField("Description Input", savePanel.transform, 
            new Vector2(0, -30), new Vector2(380, 40), "Description");
        
        // Buttons
        confirmSaveButton = CreateButton("Confirm Save", savePanel.transform, 
            new Vector2(-100, -90), new Vector2(180, 50), "Save", OnConfirmSave);
        
        cancelSaveButton = CreateButton("Cancel Save", savePanel.transform, 
            new Vector2(100, -90), new Vector2(180, 50), "Cancel", OnCancelSave);
        
        // Selection visual (line renderer)
        selectionVisual = new GameObject("Selection Visual");
        // The LineRenderer takes world positions, which UpdateSelectionVisual computes from the
        // display image's transform.
        selectionVisual.transform.SetParent(mainCanvas.transform);
        LineRenderer lineRenderer = selectionVisual.AddComponent<LineRenderer>();
        lineRenderer.startWidth = 2f;
        lineRenderer.endWidth = 2f;
        lineRenderer.positionCount = 0;
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        lineRenderer.startColor = Color.green;
        lineRenderer.endColor = Color.green;
        selectionVisual.SetActive(false);
    }
    
    /// <summary>
    /// The position and size are relative to the default centre anchors; callers that need
    /// stretching change the anchors afterwards.
    /// </summary>
    private GameObject CreatePanel(string name, Transform parent, Vector2 position, Vector2 size)
    {
        GameObject panel = new GameObject(name);
        panel.transform.SetParent(parent);
        RectTransform rect = panel.AddComponent<RectTransform>();
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        Image bg = panel.AddComponent<Image>();
        bg.color = new Color(0.1f, 0.1f, 0.1f, 0.5f);
        return panel;
    }
    
    private GameObject CreateImage(string name, Transform parent, Vector2 position, Vector2 size)
    {
        GameObject imageObj = new GameObject(name);
        imageObj.transform.SetParent(parent);
        RectTransform rect = imageObj.AddComponent<RectTransform>();
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        imageObj.AddComponent<RawImage>();
        return imageObj;
    }
    
    /// <summary>
    /// Each button gets a blue background with lighter and darker tints for hover and press, a
    /// centred label that fills the button, and the given click handler.
    /// </summary>
    private Button CreateButton(string name, Transform parent, Vector2 position, Vector2 size, string text, UnityEngine.Events.UnityAction onClick)
    {
        GameObject buttonObj = new GameObject(name);
        buttonObj.transform.SetParent(parent);
        RectTransform rect = buttonObj.AddComponent<RectTransform>();
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        Image bg = buttonObj.AddComponent<Image>();
        bg.color = new Color(0.3f, 0.5f, 0.8f);
        Button button = buttonObj.AddComponent<Button>();
        button.targetGraphic = bg;
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.3f, 0.5f, 0.8f);
        colors.highlightedColor = new Color(0.4f, 0.6f, 0.9f);
        colors.pressedColor = new Color(0.2f, 0.4f, 0.7f);
        button.colors = colors;
        
        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(buttonObj.transform);
        Text buttonText = textObj.AddComponent<Text>();
        buttonText.text = text;
        buttonText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        buttonText.fontSize = 24;
        buttonText.alignment = TextAnchor.MiddleCenter;
        buttonText.color = Color.white;
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        
        button.onClick.AddListener(onClick);
        return button;
    }
    
    /// <summary>
    /// Builds a white input field with inner text and a grey placeholder, both inset 10 pixels
    /// horizontally and 5 vertically.
    /// </summary>
    private InputField CreateInputField(string name, Transform parent, Vector2 position, Vector2 size, string placeholder)
    {
        GameObject fieldObj = new GameObject(name);
        fieldObj.transform.SetParent(parent);
        RectTransform rect = fieldObj.AddComponent<RectTransform>();
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        Image bg = fieldObj.AddComponent<Image>();
        bg.color = Color.white;
        InputField field = fieldObj.AddComponent<InputField>();
        field.targetGraphic = bg;
        
        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(fieldObj.transform);
        Text text = textObj.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = 20;
        text.color = Color.black;
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = new Vector2(10, 5);
        textRect.offsetMax = new Vector2(-10, -5);
        field.textComponent = text;
        
        GameObject placeholderObj = new GameObject("Placeholder");
        placeholderObj.transform.SetParent(fieldObj.transform);
        Text placeholderText = placeholderObj.AddComponent<Text>();
        placeholderText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        placeholderText.fontSize = 20;
        placeholderText.text = placeholder;
        placeholderText.color = new Color(0.5f, 0.5f, 0.5f);
        RectTransform placeholderRect = placeholderObj.GetComponent<RectTransform>();
        placeholderRect.anchorMin = Vector2.zero;
        placeholderRect.anchorMax = Vector2.one;
        placeholderRect.offsetMin = new Vector2(10, 5);
        placeholderRect.offsetMax = new Vector2(-10, -5);
        field.placeholder = placeholderText;
        
        return field;
    }
    
    /// <summary>
    /// The demo image is drawn only when no source texture exists, so later presses reuse the same
    /// source and simply rebuild the working copy and rerun recognition.
    /// </summary>
    public void OnLoadImageClicked()
    {
        // Create a sample texture if none exists
        if (sourceTexture == null)
        {
            // The demo image is 512 by 256. The text starts at (50, 100), and each glyph is 30 by
            // 50 with 10 pixels between glyphs, so the 11 characters end at x=480 and y=150, which
            // keeps them inside the image.
            sourceTexture = new Texture2D(512, 256);
            // Starting from an all-white array gives a clean background before the black glyphs
            // are drawn.
            Color[] colors = new Color[sourceTexture.width * sourceTexture.height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.white;
            }
            sourceTexture.SetPixels(colors);
            
            // Draw some text
            DrawTextOnTexture(sourceTexture, "ABCDE 12345", 50, 100, Color.black);
            // Apply uploads the pixel edits to the GPU, which CopyPixels needs because it copies
            // through a render texture.
            sourceTexture.Apply();
        }
        
        // Create a working copy
        if (workingTexture != null)
        {
            // Destroying the old working copy before replacing it releases its texture memory; the
            // field is then pointed at the new copy.
            Destroy(workingTexture);
        }
        workingTexture = new Texture2D(sourceTexture.width, sourceTexture.height);
        CopyPixels(sourceTexture, workingTexture);
        displayImage.texture = workingTexture;
        ProcessImage();
    }
    
    /// <summary>
    /// The source is drawn into a render texture and read back, so the copy holds CPU pixels even
    /// when the source is compressed or not readable.
    /// </summary>
    private void CopyPixels(Texture2D source, Texture2D destination)
    {
        RenderTexture renderTexture = RenderTexture.GetTemporary(source.width, source.height);
        Graphics.Blit(source, renderTexture);
        // The previously active render texture is saved and restored after ReadPixels, so other
        // rendering is left as it was.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        // ReadPixels copies from the active render texture into the destination at (0, 0); both
        // callers create the destination at the source's size, so the whole area fits.
        destination.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
        destination.Apply();
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTexture);
    }
    
    /// <summary>
    /// Draws rough block glyphs whose shape depends only on whether a character is a letter or a
    /// digit; coordinates are not checked, so the caller's layout must keep every glyph inside the
    /// texture.
    /// </summary>
    private void DrawTextOnTexture(Texture2D tex, string text, int x, int y, Color color)
    {
        // Simple block-shape text drawing for demo
        int charWidth = 30;
        int charHeight = 50;
        // Glyphs are kept apart so that each one forms blobs of its own.
        int spacing = 10;
        
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // The position moves forward even for a space, so the space still leaves a gap one
            // glyph wide beside the spacing.
            int xPos = x + i * (charWidth + spacing);
            
            if (c == ' ') continue;
            
            if (c >= 'A' && c <= 'Z')
            {
                // Draw letters
                for (int px = 0; px < charWidth; px++)
                {
                    for (int py = 0; py < charHeight; py++)
                    {
                        // For a letter the sides cover rows 17 to 49 and are joined by the full
                        // bar on row 25, forming one 30 by 33 blob; the bottom piece on row 0
                        // covers columns 11 to 19 and becomes a separate 9 by 1 blob.
                        if ((px == 0 || px == charWidth - 1) && py > charHeight / 3 || 
                            (py == charHeight / 2) || 
                            (py == 0 && px > charWidth / 3 && px < 2 * charWidth / 3))
                        {
                            tex.SetPixel(xPos + px, y + py, color);
                        }
                    }
                }
            }
            else if (c >= '0' && c <= '9')
            {
                // Draw numbers
                for (int px = 0; px < charWidth; px++)
                {
                    for (int py = 0; py < charHeight; py++)
                    {
                        // For a digit the sides cover rows 0 to 15 and 34 to 49 and join the bars
                        // on rows 0 and 49, forming two 30 by 16 blobs; the bar on row 25 touches
                        // neither and forms a 30 by 1 blob.
                        if ((px == 0 || px == charWidth - 1) && (py < charHeight / 3 || py > 2 * charHeight / 3) || 
                            (py == 0) || (py == charHeight - 1) || (py == charHeight / 2))
                        {
                            tex.SetPixel(xPos + px, y + py, color);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The old results are cleared before new ones are added, and word grouping runs only after
    /// every blob is scored, because it sorts the full list of characters.
    /// </summary>
    public void ProcessImage()
    {
        if (workingTexture == null) return;
        
        // Convert to binary (1-bit)
        if (binaryTexture != null)
        {
            // The previous black-and-white texture is destroyed before being replaced; the
            // right-hand image then shows the new one.
            Destroy(binaryTexture);
        }
        binaryTexture = ConvertToBinary(workingTexture, binaryThreshold);
        processedImage.texture = binaryTexture;
        
        // Find connected components (blobs)
        List<BlobInfo> blobs = FindConnectedComponents(binaryTexture);
        
        // Clear previous results
        ClearRecognizedCharacters();
        
        // Analyze each blob
        foreach (BlobInfo blob in blobs)
        {
            // Blobs narrower or shorter than 5 pixels are dropped. This removes the 1-pixel bars
            // from the demo glyphs, such as the 9 by 1 letter base and the 30 by 1 digit middle
            // bar.
            if (blob.width < 5 || blob.height < 5) continue; // Ignore small noise
            
            // The crop copies the whole bounding box from the black-and-white image, so it can
            // also hold pixels of other blobs that fall inside that box, not only this component's
            // pixels.
            Texture2D blobTexture = new Texture2D(blob.width, blob.height);
            Color[] pixels = new Color[blob.width * blob.height];
            
            for (int y = 0; y < blob.height; y++)
            {
                for (int x = 0; x < blob.width; x++)
                {
                    int sourceX = blob.x + x;
                    int sourceY = blob.y + y;
                    pixels[y * blob.width + x] = binaryTexture.GetPixel(sourceX, sourceY);
                }
            }
            
            blobTexture.SetPixels(pixels);
            blobTexture.Apply();
            
            // Compare with known characters
            string recognizedChar = "?";
            float bestSimilarity = 0f;
            
            foreach (CharacterData character in dataset.characters)
            {
                float similarity = CalculateSimilarity(blobTexture, character);
                // The strict comparison keeps the first template in dataset order when several
                // score the same, as happens with the example data, where every letter shares one
                // bitmap.
                if (similarity > bestSimilarity)
                {
                    bestSimilarity = similarity;
                    recognizedChar = character.character;
                }
            }
            
            // An accepted blob hands its crop texture to the RecognizedCharacter; a rejected one
            // destroys it here, so no crop outlives the pass without an owner.
            if (bestSimilarity >= similarityThreshold)
            {
                RecognizedCharacter rc = new RecognizedCharacter
                {
                    bounds = new Rect(blob.x, blob.y, blob.width, blob.height),
                    character = recognizedChar,
                    confidence = bestSimilarity,
                    texture = blobTexture
                };
                
                recognizedCharacters.Add(rc);
                CreateCharacterUI(rc);
            }
            else
            {
                Destroy(blobTexture);
            }
        }
        
        // Group characters into words
        GroupCharactersIntoWords();
        UpdateResultsDisplay();
    }
    
    /// <summary>
    /// Returns a new texture that the caller must destroy. For example, a pixel with grayscale 0.5
    /// and a threshold of 0.5 becomes white, because only values strictly below the threshold
    /// become black.
    /// </summary>
    private Texture2D ConvertToBinary(Texture2D source, float threshold)
    {
        Texture2D result = new Texture2D(source.width, source.height);
        
        for (int y = 0; y < source.height; y++)
        {
            for (int x = 0; x < source.width; x++)
            {
                Color pixel = source.GetPixel(x, y);
                float brightness = pixel.grayscale;
                
                // Nearly transparent pixels become white whatever their colour, so empty areas of
                // images with alpha never turn into ink.
                if (pixel.a < 0.1f)
                {
                    result.SetPixel(x, y, Color.white); // Transparent as white
                }
                else
                {
                    result.SetPixel(x, y, brightness < threshold ? Color.black : Color.white);
                }
            }
        }
        
        result.Apply();
        return result;
    }
    
    /// <summary>
    /// Labels 4-connected groups of dark pixels with a breadth-first fill, scanning rows from the
    /// bottom up; pixels that touch only diagonally end up in separate blobs, and each pixel is
    /// counted in at most one blob.
    /// </summary>
    private List<BlobInfo> FindConnectedComponents(Texture2D binary)
    {
        List<BlobInfo> blobs = new List<BlobInfo>();
        bool[,] visited = new bool[binary.width, binary.height];
        
        for (int y = 0; y < binary.height; y++)
        {
            for (int x = 0; x < binary.width; x++)
            {
                if (!visited[x, y] && binary.GetPixel(x, y).grayscale < 0.5f)
                {
                    // Found a new connected component
                    BlobInfo blob = new BlobInfo();
                    blob.x = x;
                    blob.y = y;
                    
                    // BFS to find all connected pixels
                    Queue<Vector2Int> queue = new Queue<Vector2Int>();
                    queue.Enqueue(new Vector2Int(x, y));
                    // Pixels are marked as visited when they are queued, not when they are taken
                    // out, so no pixel can enter the queue twice.
                    visited[x, y] = true;
                    
                    int minX = x, minY = y, maxX = x, maxY = y;
                    
                    while (queue.Count > 0)
                    {
                        Vector2Int current = queue.Dequeue();
                        blob.pixels.Add(current);
                        
                        minX = Mathf.Min(minX, current.x);
                        minY = Mathf.Min(minY, current.y);
                        maxX = Mathf.Max(maxX, current.x);
                        maxY = Mathf.Max(maxY, current.y);
                        
                        // Check neighbors
                        int[] dx = { -1, 0, 1, 0 };
                        int[] dy = { 0, -1, 0, 1 };
                        
                        for (int i = 0; i < 4; i++)
                        {
                            int nx = current.x + dx[i];
                            int ny = current.y + dy[i];
                            
                            if (nx >= 0 && nx < binary.width && ny >= 0 && ny < binary.height && 
                                !visited[nx, ny] && binary.GetPixel(nx, ny).grayscale < 0.5f)
                            {
                                queue.Enqueue(new Vector2Int(nx, ny));
                                visited[nx, ny] = true;
                            }
                        }
                    }
                    
                    blob.x = minX;
                    blob.y = minY;
                    // Width and height include both end pixels: a blob covering x 50 to 79 is 30
                    // wide.
                    blob.width = maxX - minX + 1;
                    blob.height = maxY - minY + 1;
                    
                    blobs.Add(blob);
                }
            }
        }
        
        return blobs;
    }
    
    /// <summary>
    /// Returns the share of template cells, from 0 to 1, where the blob scaled to the template's
    /// size agrees, counting matching background as well as matching ink. The template's pixelData
    /// must hold width times height entries in rows from the bottom up.
    /// </summary>
    private float CalculateSimilarity(Texture2D blob, CharacterData template)
    {
        // Resize blob to match template dimensions
        Texture2D resizedBlob = new Texture2D(template.width, template.height);
        for (int y = 0; y < template.height; y++)
        {
            for (int x = 0; x < template.width; x++)
            {
                // Simple nearest-neighbor scaling
                int blobX = Mathf.FloorToInt((float)(x * blob.width) / template.width);
                int blobY = Mathf.FloorToInt((float)(y * blob.height) / template.height);
                resizedBlob.SetPixel(x, y, blob.GetPixel(blobX, blobY));
            }
        }
        resizedBlob.Apply();
        
        // Compare pixel by pixel
        int matchingPixels = 0;
        int totalPixels = template.width * template.height;
        
        for (int y = 0; y < template.height; y++)
        {
            for (int x = 0; x < template.width; x++)
            {
                // A stored 1 means ink, matching how OnConfirmSave and CreateExampleData fill
                // pixelData.
                bool templatePixel = template.pixelData[y * template.width + x] == 1;
                bool blobPixel = resizedBlob.GetPixel(x, y).grayscale < 0.5f;
                
                if (templatePixel == blobPixel)
                {
                    matchingPixels++;
                }
            }
        }
        
        // The scaled copy is created for every blob and template pair, so it is destroyed here
        // before returning the score.
        Destroy(resizedBlob);
        return (float)matchingPixels / totalPixels;
    }
    
    /// <summary>
    /// Converts texture-pixel vertices back into the image's local space, reversing the mapping in
    /// Update, then into world positions for the line. It needs at least two points, and it adds
    /// one extra position to close the loop, so three points use four positions.
    /// </summary>
    private void UpdateSelectionVisual()
    {
        if (selectionPoints.Count < 2) return;
        
        LineRenderer lineRenderer = selectionVisual.GetComponent<LineRenderer>();
        lineRenderer.positionCount = selectionPoints.Count + 1;
        
        // Convert texture points to world points
        for (int i = 0; i < selectionPoints.Count; i++)
        {
            Vector2 point = selectionPoints[i];
            float localX = (point.x / workingTexture.width) * displayImage.rectTransform.sizeDelta.x - (displayImage.rectTransform.sizeDelta.x / 2);
            float localY = (point.y / workingTexture.height) * displayImage.rectTransform.sizeDelta.y - (displayImage.rectTransform.sizeDelta.y / 2);
            
            Vector3 worldPoint = displayImage.transform.TransformPoint(new Vector3(localX, localY, 0));
            lineRenderer.SetPosition(i, worldPoint);
        }
        
        // Close the loop
        if (selectionPoints.Count > 0)
        {
            Vector2 first = selectionPoints[0];
            float localX = (first.x / workingTexture.width) * displayImage.rectTransform.sizeDelta.x - (displayImage.rectTransform.sizeDelta.x / 2);
            float localY = (first.y / workingTexture.height) * displayImage.rectTransform.sizeDelta.y - (displayImage.rectTransform.sizeDelta.y / 2);
            
            Vector3 worldPoint = displayImage.transform.TransformPoint(new Vector3(localX, localY, 0));
            lineRenderer.SetPosition(selectionPoints.Count, worldPoint);
        }
        
        selectionVisual.SetActive(true);
    }
    
    /// <summary>
    /// Called by the Draw Selection button. Update ignores clicks on this button, so pressing it to
    /// finish does not add a stray vertex. Leaving selection mode with fewer than three points
    /// cancels instead of finishing.
    /// </summary>
    private void ToggleDrawSelection()
    {
        isDrawingSelection = !isDrawingSelection;
        
        if (isDrawingSelection)
        {
            selectionPoints.Clear();
            drawSelectionButton.GetComponentInChildren<Text>().text = "Finish Selection";
        }
        else
        {
            if (selectionPoints.Count >= 3)
            {
                FinishSelection();
            }
            else
            {
                CancelSelection();
            }
        }
    }
    
    /// <summary>
    /// Only the axis-aligned bounding box of the polygon is kept. For example, points (10, 20),
    /// (60, 25) and (40, 90) give a box at (10, 20) that is 50 wide and 70 high. The line stays
    /// visible until the save dialog is confirmed or cancelled.
    /// </summary>
    private void FinishSelection()
    {
        isDrawingSelection = false;
        drawSelectionButton.GetComponentInChildren<Text>().text = "Draw Selection";
        
        // Calculate bounding rect from selection points
        float minX = float.MaxValue, minY = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue;
        
        foreach (Vector2 point in selectionPoints)
        {
            minX = Mathf.Min(minX, point.x);
            minY = Mathf.Min(minY, point.y);
            maxX = Mathf.Max(maxX, point.x);
            maxY = Mathf.Max(maxY, point.y);
        }
        
        currentSelectionRect = new Rect(minX, minY, maxX - minX, maxY - minY);
        
        // Show save panel
        savePanel.SetActive(true);
        // The dialog fields are emptied each time, so text from an earlier save does not carry
        // over to the new template.
        characterInputField.text = "";
        tagsInputField.text = "";
        descriptionInputField.text = "";
    }
    
    /// <summary>
    /// Leaves selection mode without a box, clears the vertices and hides the line; the save dialog
    /// is not opened.
    /// </summary>
    private void CancelSelection()
    {
        isDrawingSelection = false;
        drawSelectionButton.GetComponentInChildren<Text>().text = "Draw Selection";
        selectionPoints.Clear();
        selectionVisual.SetActive(false);
    }
    
    /// <summary>
    /// Crops the selected box from the working image, stores its black-and-white bitmap, outline,
    /// average colour and PNG as a new template, saves the whole set, and reruns recognition so the
    /// new template counts at once.
    /// </summary>
    public void OnConfirmSave()
    {
        if (workingTexture == null) return;
        
        // Extract selected area
        int x = Mathf.FloorToInt(currentSelectionRect.x);
        int y = Mathf.FloorToInt(currentSelectionRect.y);
        int width = Mathf.FloorToInt(currentSelectionRect.width);
        int height = Mathf.FloorToInt(currentSelectionRect.height);
        
        // Ensure we're within bounds. A part left of or below the image is cut off, not shifted in.
        width += Mathf.Min(x, 0);
        height += Mathf.Min(y, 0);
        // After clamping, the box lies fully inside the image and is at least 1 by 1. For example,
        // in a 512-wide image a box at x 500 that is 30 wide is cut to 12 wide.
        x = Mathf.Clamp(x, 0, workingTexture.width - 1);
        y = Mathf.Clamp(y, 0, workingTexture.height - 1);
        width = Mathf.Clamp(width, 1, workingTexture.width - x);
        height = Mathf.Clamp(height, 1, workingTexture.height - y);
        
        Texture2D selectedArea = new Texture2D(width, height);
        // GetPixels reads the box from the working image with the origin at the bottom left, the
        // same origin the selection points use.
        Color[] pixels = workingTexture.GetPixels(x, y, width, height);
        selectedArea.SetPixels(pixels);
        selectedArea.Apply();
        
        // Convert to binary
        Texture2D binarySelected = ConvertToBinary(selectedArea, binaryThreshold);
        
        // Create character data
        byte[] pixelData = new byte[width * height];
        // The bitmap is stored in rows from the bottom up with 1 for ink, the layout that
        // CalculateSimilarity indexes.
        for (int py = 0; py < height; py++)
        {
            for (int px = 0; px < width; px++)
            {
                pixelData[py * width + px] = (byte)(binarySelected.GetPixel(px, py).grayscale < 0.5f ? 1 : 0);
            }
        }
        
        // Calculate average color
        float totalR = 0f;
        float totalG = 0f;
        float totalB = 0f;
        foreach (Color pixel in pixels)
        {
            totalR += pixel.r;
            totalG += pixel.g;
            totalB += pixel.b;
        }
        // The clamping above makes the area at least 1 pixel, so these divisions never divide by
        // zero.
        int pixelCount = pixels.Length;
        Color averageColor = new Color(totalR / pixelCount, totalG / pixelCount, totalB / pixelCount);
        
        // An empty character field is stored as "?", and longer text is kept whole as the label.
        // Tags are split on commas and spaces with empty pieces dropped, so "round, tall" gives
        // "round" and "tall".
        CharacterData newCharacter = new CharacterData
        {
            character = characterInputField.text.Length > 0 ? characterInputField.text : "?",
            tags = tagsInputField.text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries),
            description = descriptionInputField.text,
            width = width,
            height = height,
            averageColor = averageColor,
            textureBase64 = Convert.ToBase64String(selectedArea.EncodeToPNG()),
            pixelData = pixelData,
            outlinePoints = ExtractOutline(binarySelected)
        };
        // Both temporary textures are destroyed only after the PNG and the outline have been taken
        // from them.
        Destroy(selectedArea);
        Destroy(binarySelected);
        
        // The new template is appended and then the whole set is written out again, not just the
        // new entry.
        dataset.characters.Add(newCharacter);
        SaveDataset();
        
        // The selection points are not cleared here; ToggleDrawSelection clears them when the next
        // selection starts.
        savePanel.SetActive(false);
        selectionVisual.SetActive(false);
        
        // Reprocess image to update recognition
        ProcessImage();
    }
    
    /// <summary>
    /// Discards the selected box without saving; the selection vertices stay until the next
    /// selection starts.
    /// </summary>
    public void OnCancelSave()
    {
        savePanel.SetActive(false);
        selectionVisual.SetActive(false);
    }
    
    /// <summary>
    /// Collects every ink pixel that has at least one light neighbour among its eight neighbours
    /// inside the image, in row order from the bottom up, so the result is a set of points rather
    /// than an ordered contour. Neighbours beyond the image edge do not count as light.
    /// </summary>
    private List<Vector2> ExtractOutline(Texture2D binary)
    {
        List<Vector2> outline = new List<Vector2>();
        
        for (int y = 0; y < binary.height; y++)
        {
            for (int x = 0; x < binary.width; x++)
            {
                if (binary.GetPixel(x, y).grayscale < 0.5f)
                {
                    // Check if it's an edge pixel
                    bool isEdge = false;
                    for (int dy = -1; dy <= 1 && !isEdge; dy++)
                    {
                        for (int dx = -1; dx <= 1 && !isEdge; dx++)
                        {
                            if (dx == 0 && dy == 0) continue;
                            int nx = x + dx;
                            int ny = y + dy;
                            if (nx >= 0 && nx < binary.width && ny >= 0 && ny < binary.height && 
                                binary.GetPixel(nx, ny).grayscale > 0.5f)
                            {
                                isEdge = true;
                            }
                        }
                    }
                    
                    if (isEdge)
                    {
                        outline.Add(new Vector2(x, y));
                    }
                }
            }
        }
        
        return outline;
    }
    
    /// <summary>
    /// Places a translucent green box and a label such as "A (83%)" for a confidence of 0.834; the
    /// blob's pixel coordinates are used directly as the canvas position, with no conversion
    /// through the display image.
    /// </summary>
    private void CreateCharacterUI(RecognizedCharacter rc)
    {
        // Create a UI element to visualize the recognized character
        GameObject charObj = new GameObject("Character_" + rc.character);
        charObj.transform.SetParent(mainCanvas.transform);
        RectTransform rect = charObj.AddComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(rc.bounds.x, rc.bounds.y);
        rect.sizeDelta = new Vector2(rc.bounds.width, rc.bounds.height);
        
        Image img = charObj.AddComponent<Image>();
        img.color = new Color(0, 1, 0, 0.3f);
        
        // Add label
        GameObject labelObj = new GameObject("Label");
        labelObj.transform.SetParent(charObj.transform);
        Text label = labelObj.AddComponent<Text>();
        label.text = rc.character + " (" + (rc.confidence * 100).ToString("F0") + "%)";
        label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        label.fontSize = 14;
        label.alignment = TextAnchor.MiddleCenter;
        label.color = Color.white;
        
        RectTransform labelRect = labelObj.GetComponent<RectTransform>();
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = Vector2.zero;
        labelRect.offsetMax = Vector2.zero;
        
        rc.uiElement = charObj;
    }
    
    private void GroupCharactersIntoWords()
    {
        recognizedWords.Clear();
        
        // Sort characters into lines from the top, then by X position. A character's line is the
        // top of the highest character whose vertical range holds the character's middle.
        Func<RecognizedCharacter, float> lineTop = c => recognizedCharacters
            .Where(o => o.bounds.y <= c.bounds.y + c.bounds.height / 2 && c.bounds.y + c.bounds.height / 2 <= o.bounds.y + o.bounds.height)
            .Max(o => o.bounds.y + o.bounds.height);
        // Higher lines come first because texture Y grows upward, then left to right. For example,
        // a character at y 100 with height 33 and one at y 110 with height 20 both have a middle
        // inside the first one's range, so both get line top 133. Each character's middle always
        // lies inside its own range, so Max never sees an empty set.
        List<RecognizedCharacter> sortedChars = recognizedCharacters.OrderByDescending(lineTop).ThenBy(c => c.bounds.x).ToList();
        
        List<RecognizedCharacter> currentWord = new List<RecognizedCharacter>();
        
        foreach (RecognizedCharacter rc in sortedChars)
        {
            if (currentWord.Count == 0)
            {
                currentWord.Add(rc);
            }
            else
            {
                RecognizedCharacter last = currentWord[currentWord.Count - 1];
                // The gap is measured from the right edge of the previous character, not from the
                // widest one so far, and it can be negative when boxes overlap. For example, a
                // character at x=100 with width 30 and the next one at x=145 leave a gap of 15,
                // which stays within the default threshold of 20. A new line always starts a new
                // word.
                float distance = rc.bounds.x - (last.bounds.x + last.bounds.width);
                
                // lineTop is recomputed for both characters here with the same calculation that
                // sorted them, so characters placed on one line compare as equal.
                if (distance <= proximityThreshold && lineTop(rc) == lineTop(last))
                {
                    currentWord.Add(rc);
                }
                else
                {
                    // End of current word
                    CreateWord(currentWord);
                    // A fresh list is made rather than clearing the old one, because CreateWord
                    // keeps the list it was given as the word's character list.
                    currentWord = new List<RecognizedCharacter> { rc };
                }
            }
        }
        
        // Add the last word
        if (currentWord.Count > 0)
        {
            CreateWord(currentWord);
        }
    }
    
    /// <summary>
    /// The word's bounds are the union of its characters' boxes, and its text joins their labels in
    /// the given order; the list passed in is kept, not copied. A translucent blue overlay is added
    /// using the same direct coordinates as the character overlays.
    /// </summary>
    private void CreateWord(List<RecognizedCharacter> characters)
    {
        if (characters.Count == 0) return;
        
        // Calculate word bounds
        float minX = float.MaxValue, minY = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue;
        
        foreach (RecognizedCharacter rc in characters)
        {
            minX = Mathf.Min(minX, rc.bounds.x);
            minY = Mathf.Min(minY, rc.bounds.y);
            maxX = Mathf.Max(maxX, rc.bounds.x + rc.bounds.width);
            maxY = Mathf.Max(maxY, rc.bounds.y + rc.bounds.height);
        }
        
        Rect wordBounds = new Rect(minX, minY, maxX - minX, maxY - minY);
        string wordText = string.Join("", characters.Select(c => c.character));
        
        RecognizedWord word = new RecognizedWord
        {
            characters = characters,
            bounds = wordBounds,
            word = wordText
        };
        
        recognizedWords.Add(word);
        
        // Create UI for the word
        GameObject wordObj = new GameObject("Word_" + wordText);
        wordObj.transform.SetParent(mainCanvas.transform);
        RectTransform rect = wordObj.AddComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(wordBounds.x, wordBounds.y);
        rect.sizeDelta = new Vector2(wordBounds.width, wordBounds.height);
        
        Image img = wordObj.AddComponent<Image>();
        img.color = new Color(0, 0, 1, 0.2f);
        
        word.uiElement = wordObj;
    }
    
    /// <summary>
    /// Rebuilds the results list with one 30-pixel row per word, stacked from the top down. Destroy
    /// takes effect at the end of the frame, so removing children while looping over the transform
    /// does not disturb the loop.
    /// </summary>
    private void UpdateResultsDisplay()
    {
        // Clear previous results
        foreach (Transform child in resultsContent.transform)
        {
            Destroy(child.gameObject);
        }
        
        // Add new results
        float yPos = 0;
        float itemHeight = 30;
        
        foreach (RecognizedWord word in recognizedWords)
        {
            GameObject itemObj = new GameObject("Result_" + word.word);
            itemObj.transform.SetParent(resultsContent.transform);
            
            Text itemText = itemObj.AddComponent<Text>();
            itemText.text = word.word;
            itemText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            itemText.fontSize = 24;
            itemText.alignment = TextAnchor.MiddleLeft;
            itemText.color = Color.white;
            
            RectTransform rect = itemObj.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.pivot = new Vector2(0.5f, 1);
            rect.anchoredPosition = new Vector2(0, yPos);
            rect.sizeDelta = new Vector2(0, itemHeight);
            
            yPos -= itemHeight;
        }
        
        // Update the scroll rect content size
        resultsContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, -yPos);
    }
    
    /// <summary>
    /// Must run before new results are added, because it destroys everything in both lists and then
    /// empties them.
    /// </summary>
    private void ClearRecognizedCharacters()
    {
        // The overlays and blob textures are destroyed before the lists are cleared. Once the
        // lists are cleared there is nothing left that refers to these objects.
        foreach (RecognizedCharacter rc in recognizedCharacters)
        {
            if (rc.uiElement != null)
            {
                Destroy(rc.uiElement);
            }
            Destroy(rc.texture);
        }
        
        // Word overlays are separate objects from the character overlays destroyed above, so each
        // one is destroyed here as well.
        foreach (RecognizedWord word in recognizedWords)
        {
            if (word.uiElement != null)
            {
                Destroy(word.uiElement);
            }
        }
        
        recognizedCharacters.Clear();
        recognizedWords.Clear();
    }
    
    /// <summary>
    /// Shows or hides only the blue word overlays; the results list and the character overlays are
    /// left as they are. Matching is a case-insensitive substring test, so "bc" matches "ABCDE".
    /// </summary>
    private void OnSearchChanged(string searchText)
    {
        if (string.IsNullOrEmpty(searchText))
        {
            // Show all words
            foreach (RecognizedWord word in recognizedWords)
            {
                if (word.uiElement != null)
                {
                    word.uiElement.SetActive(true);
                }
            }
        }
        else
        {
            // Filter words
            foreach (RecognizedWord word in recognizedWords)
            {
                bool match = word.word.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
                if (word.uiElement != null)
                {
                    word.uiElement.SetActive(match);
                }
            }
        }
    }
    
    /// <summary>
    /// Writes the whole set as indented JSON through JsonUtility; any error is only logged, so
    /// callers carry on whether or not the write succeeded.
    /// </summary>
    private void SaveDataset()
    {
        try
        {
            string json = JsonUtility.ToJson(dataset, true);
            File.WriteAllText(dataPath, json);
            Debug.Log("Dataset saved to: " + dataPath);
        }
        catch (Exception e)
        {
            Debug.LogError("Error saving dataset: " + e.Message);
        }
    }
    
    /// <summary>
    /// A missing file or a read or parse error leaves the current dataset unchanged; a successful
    /// read replaces the whole object with the parsed one.
    /// </summary>
    private void LoadDataset()
    {
        try
        {
            if (File.Exists(dataPath))
            {
                string json = File.ReadAllText(dataPath);
                dataset = JsonUtility.FromJson<CharacterDataset>(json);
                Debug.Log("Dataset loaded from: " + dataPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading dataset: " + e.Message);
        }
    }
    
    /// <summary>
    /// Builds one 30 by 50 template for each of the 26 capital letters and 10 digits, using the
    /// same drawing rules as DrawTextOnTexture, so the demo glyphs match these templates pixel for
    /// pixel. The shape depends only on whether the character is a letter or a digit, so all
    /// letters share one bitmap and all digits share another.
    /// </summary>
    private void CreateExampleData()
    {
        Debug.Log("Creating example character data...");
        
        // Create example characters for all letters and digits
        string exampleChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        
        foreach (char ch in exampleChars)
        {
            int width = 30;
            int height = 50;
            Texture2D tex = new Texture2D(width, height);
            Color[] colors = new Color[width * height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.white;
            }
            tex.SetPixels(colors);
            
            // Draw the character
            if (ch >= 'A' && ch <= 'Z')
            {
                // Draw letters
                for (int px = 0; px < width; px++)
                {
                    for (int py = 0; py < height; py++)
                    {
                        if ((px == 0 || px == width - 1) && py > height / 3 || 
                            (py == height / 2) || 
                            (py == 0 && px > width / 3 && px < 2 * width / 3))
                        {
                            tex.SetPixel(px, py, Color.black);
                        }
                    }
                }
            }
            else if (ch >= '0' && ch <= '9')
            {
                // Draw numbers
                for (int px = 0; px < width; px++)
                {
                    for (int py = 0; py < height; py++)
                    {
                        if ((px == 0 || px == width - 1) && (py < height / 3 || py > 2 * height / 3) || 
                            (py == 0) || (py == height - 1) || (py == height / 2))
                        {
                            tex.SetPixel(px, py, Color.black);
                        }
                    }
                }
            }
            
            tex.Apply();
            
            // Convert to binary
            byte[] pixelData = new byte[width * height];
            for (int py = 0; py < height; py++)
            {
                for (int px = 0; px < width; px++)
                {
                    // The bitmap is read straight from the drawn texture without ConvertToBinary,
                    // because it holds only pure black and pure white pixels.
                    pixelData[py * width + px] = (byte)(tex.GetPixel(px, py).grayscale < 0.5f ? 1 : 0);
                }
            }
            
            CharacterData newCharacter = new CharacterData
            {
                character = ch.ToString(),
                tags = new string[] { ch.ToString(), ch >= 'A' && ch <= 'Z' ? "letter" : "number" },
                description = "Example " + (ch >= 'A' && ch <= 'Z' ? "letter" : "number") + " " + ch.ToString(),
                width = width,
                height = height,
                averageColor = Color.black,
                textureBase64 = Convert.ToBase64String(tex.EncodeToPNG()),
                pixelData = pixelData,
                outlinePoints = ExtractOutline(tex)
            };
            
            // Templates are only collected in the loop; the file is written once after all 36 have
            // been added.
            dataset.characters.Add(newCharacter);
        }
        
        SaveDataset();
    }
}
