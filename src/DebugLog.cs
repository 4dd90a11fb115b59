/*
 * Shows an on-screen log. Log prints a line to the console and appends it to a text buffer capped
 * at kMaxLogSize characters, and OnGUI draws that buffer in a scroll view over half the screen.
 * Awake sets the static Instance to the most recently awakened component.
 */
using UnityEngine;

public class DebugLog : MonoBehaviour {
    public GUISkin fb_GUISkin;
    private const int kMaxLogSize = 16382;
    private static DebugLog _instance;
    public static DebugLog Instance
    {
        get
        {
            return _instance;
        }
    }
    /// <summary>
    /// 是否显示LOG
    /// </summary>
    public bool UIEnabled = true;
    private string logText = string.Empty;
    private Vector2 scrollViewVector = Vector2.zero;
    public void Log(string s)
    {
        if (!UIEnabled) return;
        print(s);
        logText = logText + s + "\n";
        // Drops whole lines from the front, oldest first, until the text fits within the cap.
        while (logText.Length > kMaxLogSize)
        {
            int index = logText.IndexOf("\n");
            logText = logText.Substring(index + 1);
        }
        // A very large y scrolls the view to the bottom, so the newest line shows.
        scrollViewVector.y = int.MaxValue;
    }
    void GUIDisplayLog()
    {
        scrollViewVector = GUILayout.BeginScrollView(scrollViewVector);
        GUILayout.Label(logText);
        GUILayout.EndScrollView();
    }
    void OnGUI()
    {
        if (!UIEnabled) return;

        GUI.skin = fb_GUISkin;
        Rect logRect;
        // Portrait uses the bottom half of the screen, landscape the right half.
        if(Screen.width<Screen.height)
        {
            logRect = new Rect(0, Screen.height * 0.5f, Screen.width, Screen.height * 0.5f);
        }
        else
        {
            logRect = new Rect(Screen.width * 0.5f, 0, Screen.width * 0.5f, Screen.height );
        }
        GUILayout.BeginArea(logRect);
        GUIDisplayLog();
        GUILayout.EndArea();
    }
	// Use this for initialization
	void Awake () {
        _instance = this;
	}

    void Start () {
        
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
