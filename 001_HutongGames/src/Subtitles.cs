/*
 * Shows localised subtitle text on a TextMesh one group of sentences at a time, fading each group
 * in and out. DisplayText fetches the text, splits it on the language's sentence separator, merges
 * the sentences into groups bounded by a maximum length, word-wraps the first group and sets its
 * display time from its character count. Update counts that time down, fades the renderer colour
 * in over the first fadeTime seconds and out over the last, then calls UpdateText to show the next
 * group, disabling the component after the last one. Per-language limits and timeDivider come from
 * GameController.localisationData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

public class Subtitles : MonoBehaviour {

    public TextMesh textMesh;
    public float fadeTime;
    float timeDivider = 15.5f;
    List<string> textChunks = new List<string>();

    int maxCharacters;
    int maxLines;
    int maxSentenceLength;
    int currentSentenceChunk;
    string[] sentenceChunks;

    float timeToNext;
    float dispTime;
    Color color;
    Color clearColor;

    Renderer render;

    public void DisplayText(string localisationKey) {
        if (string.IsNullOrEmpty(localisationKey)) {
            return;
        }

        currentSentenceChunk = 0;
        string displayText = string.Empty;

        string localisedText = GameController.localisationData.GetLocalisedText(localisationKey);
        string splitCharacter = GameController.localisationData.CurrentLanguageData.sentenceSeperator;
        
        // Only the separator's first character is used to split; the whole separator string is
        // added back below.
        sentenceChunks = localisedText.Split(splitCharacter[0]);
        maxSentenceLength = GameController.localisationData.CurrentLanguageData.maxSubtitleSentenceLength;
        maxCharacters = GameController.localisationData.CurrentLanguageData.maxSubtitleCharsPerLine;
        timeDivider = GameController.localisationData.CurrentLanguageData.subtitleTimeDivider;

        List<string> finalList = new List<string>(sentenceChunks); 
        finalList.RemoveAll(s => string.IsNullOrEmpty(s));
        sentenceChunks = finalList.ToArray();

        for(int i=0; i<sentenceChunks.Length; i++) {
            // Empty chunks were removed above, so Length-1 is a valid index. A chunk ending in
            // ASCII or full-width ? or ! keeps that ending, and every other chunk gets back the
            // separator that Split removed.
            if (!sentenceChunks[i].Substring(sentenceChunks[i].Length-1,1).Equals("?") &&
                !sentenceChunks[i].Substring(sentenceChunks[i].Length-1,1).Equals("!") &&
                !sentenceChunks[i].Substring(sentenceChunks[i].Length-1,1).Equals("？") &&
                !sentenceChunks[i].Substring(sentenceChunks[i].Length-1,1).Equals("！")) {
                sentenceChunks[i] += splitCharacter;
            }
        }

        List<string> sentenceList = new List<string>();

        string currSentence = string.Empty;
        // Sentences are added to the current group until its length passes maxSentenceLength, then
        // the group is emitted and a new one starts. A remainder is emitted after the loop.
        for(int i=0; i<sentenceChunks.Length; i++) {
            int index = currSentence.Length;
            currSentence += sentenceChunks[i];
            if (currSentence.Length > maxSentenceLength) {
                currSentence.Remove(index, sentenceChunks[i].Length-1);
                sentenceList.Add(currSentence);
                currSentence = string.Empty;
            }
        }

        if (!string.IsNullOrEmpty(currSentence)) {
            sentenceList.Add(currSentence);
        }

        if (sentenceList.Count > 0) {
            sentenceChunks = sentenceList.ToArray();
        }

        if (sentenceChunks.Length == 0) {
            return;
        }

        // Each wrapped line is prefixed with "\n", so the text starts with an empty line and the
        // newlines count toward the timing length.
        textChunks = WordWrap(sentenceChunks[currentSentenceChunk], maxCharacters);
        for (int i = 0; i < textChunks.Count; ++i) {
            displayText = displayText + "\n" + textChunks[i];
        }
	

	    textMesh.text = displayText;
	    
	    if(sentenceChunks.Length > 0) {
            // Seconds shown equal characters divided by timeDivider; for example, 62 characters at
            // 15.5 give 4 s.
            dispTime = timeToNext = displayText.Length / timeDivider;
            this.enabled = true;
	    } else {
            dispTime = timeToNext = Mathf.Infinity;
            this.enabled = false;
	    }
    }
	
	public void UpdateText()
    {
        string displayText = string.Empty;
        // The index moves ahead first. Going past the last group clears the text, rewinds to 0 and
        // disables Update.
        currentSentenceChunk++;

	    if (sentenceChunks == null || currentSentenceChunk >= sentenceChunks.Length) {
		    textMesh.text = string.Empty;
		    currentSentenceChunk = 0;

		    dispTime = timeToNext = Mathf.Infinity;
		    enabled = false;
		    return;
	    } else {
		    textChunks = WordWrap(sentenceChunks[currentSentenceChunk], maxCharacters);
		    for (int i = 0; i < textChunks.Count; ++i) {
			    displayText = displayText + "\n" + textChunks[i];
		    }

		    textMesh.text = displayText;
		    dispTime = timeToNext = displayText.Length / timeDivider;
		    enabled = true;
	    }
    }

	/// <summary>
	/// Text with no spaces or newlines, such as unspaced scripts, is cut into fixed slices of
	/// maxCharacters. Otherwise each newline-separated paragraph is split into words at spaces,
	/// full-width commas and full stops, with the punctuation kept on the word before it, and the
	/// words are packed greedily. For example, "ab cd ef" with a maximum of 5 gives "ab cd" and
	/// "ef". A word longer than the maximum takes a line of its own and is not cut.
	/// </summary>
	public static List<string> WordWrap(string input, int maxCharacters) {
        List<string> lines = new List<string>();

        if (!input.Contains(" ") && !input.Contains("\n")) {
            for (int i = 0; i < input.Length; i += maxCharacters) {
                lines.Add(input.Substring(i, Math.Min(maxCharacters, input.Length - i)));
            }
        }
        else {
            string[] paragraphs = input.Split('\n');
            foreach (string paragraph in paragraphs) {
                List<string> words = new List<string>();
                int last = 0;
                for (int i = 0; i < paragraph.Length; ++i) {
                    if (paragraph[i] == ' ' || paragraph[i] == '，' || paragraph[i] == '。') {
						words.Add(paragraph.Substring(last, i - last));
						if (paragraph[i] != ' ') {
							words[words.Count -1] += paragraph[i];
						}
                        last = i + 1;
                    }
                }
                if (last < paragraph.Length) {
                    words.Add(paragraph.Substring(last, paragraph.Length - last));
                }

                string[] wordArray = words.ToArray();
                string line = string.Empty;

                foreach (string word in wordArray) {
                    if ((line + word).Length > maxCharacters) {
                        lines.Add(line.Trim());
                        line = string.Empty;
                    }
                    line += string.Format("{0} ", word);
                }
                if (line.Length > 0) {
                    lines.Add(line.Trim());
                }
            }
        }
		return lines;
    }
	
	/// <summary>
	/// Empties the list passed in by removing each chunk from its front; for example, 7 items with
	/// size 3 give chunks of 3, 3 and 1.
	/// </summary>
	public static List<List<T>> BreakIntoChunks<T>(List<T> list, int chunkSize) {
        if (chunkSize <= 0) {
            throw new ArgumentException("chunkSize must be greater than 0.");
        }

        List<List<T>> retVal = new List<List<T>>();
        while (list.Count > 0)
        {
            int count = list.Count > chunkSize ? chunkSize : list.Count;
            retVal.Add(list.GetRange(0, count));
            list.RemoveRange(0, count);
        }
        return retVal;
    }

    void Awake()
    {
	    render = GetComponent<Renderer>();
    }

    // Use this for initialization
    void Start () {
        // Keeps an opaque and a fully transparent version of the material colour for the fades.
        clearColor = color = GetComponent<Renderer>().material.color;
        clearColor.a = 0f;
        color.a = 1f;
    }
	
	// Update is called once per frame
	void Update () {
		// Renderer visibility follows the PlayMaker global bool "SubtitlesOn" every frame, while
		// the timing keeps running when hidden.
		render.enabled = PlayMakerGlobals.Instance.Variables.FindFsmBool("SubtitlesOn").Value;

        timeToNext -= Time.deltaTime;

        if (timeToNext <= 0f) {
            UpdateText();
            return;
        }
        
        // Fade-out is checked before fade-in, so it wins when dispTime is under twice fadeTime.
        // With dispTime 4 and fadeTime 0.5, the text fades in over 0–0.5 s and out over 3.5–4 s.
        if(timeToNext <= fadeTime) {
            render.material.color = Color.Lerp(color, clearColor, (fadeTime - timeToNext) / fadeTime);
            return;
        }
        
        float delta = dispTime - timeToNext;

        if(delta <= fadeTime) {
            render.material.color = Color.Lerp(clearColor, color, delta / fadeTime);
            return;
        }

		render.material.color = color;
    }
}
