using UnityEngine;
using System.Text;


//!!!ONLY attach to GameObject with a TEXTMESH

/// <summary>
/// Gets the language set on EventReceiverLanguageChange which can be on ANY gameObject
/// Loads Text into TextMesh and localises it
/// </summary>
[RequireComponent (typeof(TextMesh))]
[RequireComponent (typeof(EventReceiverLanguageChange))]
public class LocalisableText : MonoBehaviour {
	
	/// <summary>
	/// Setting LabelLookup refreshes the mesh at once, so it relies on Awake having already fetched
	/// the TextMesh.
	/// </summary>
	string _labelLookup = null;
	public string LabelLookup{ 
		get { 
			return _labelLookup;
		}
		set{ 
			_labelLookup = value;
			this.UpdateText ();
		} 
	}
	
	TextMesh mesh = null;
	public int characterWrapSize = 0;
	public string autoLocaliseLabel = string.Empty;
	
	//From http://answers.unity3d.com/questions/633907/insert-line-breaks-between-words.html
	public static string BreakLine(string text, int maxCharsInLine){
		int counter = 0;
		StringBuilder parsedString = new StringBuilder(); // cached string
		
		for(int i=0; i<text.Length; i++){
			char character = text[i];
			if(char.IsWhiteSpace(character) && counter >= maxCharsInLine){ // break only if new word achieved
				parsedString.AppendLine();
				counter = 0; // lets reset the line character counter
			} else {
				parsedString.Append(character);
				counter++;
			}
		}
		
		return parsedString.ToString(); // returns the clean string
	}
	
	void UpdateText () {
		
		if(string.IsNullOrEmpty(_labelLookup)){
			//just do nothing the label hasn't been set yet
			return;
		}
		
		string localisedText = GameController.localisationData.GetLocalisedText(_labelLookup);
		
		if(characterWrapSize > 0){
			localisedText = LocalisableText.BreakLine(localisedText, characterWrapSize);
		}
		
		mesh.text = localisedText;
	}
	
	/// <summary>
	/// autoLocaliseLabel lets a label be set in the inspector. Otherwise LabelLookup is set later
	/// from code.
	/// </summary>
	void Awake(){
		if(!string.IsNullOrEmpty(autoLocaliseLabel)){
			_labelLookup = autoLocaliseLabel;
		}
		
		EventReceiverLanguageChange eventReceiver = GetComponent<EventReceiverLanguageChange>();
		// This assignment replaces any handler already on the receiver rather than adding to it.
		eventReceiver.OnEventReceiveLanguageChange = OnEventLanguageChange;

		
		// The mesh must be fetched before UpdateText runs, because UpdateText writes to it.
		mesh = GetComponent<TextMesh>();
		
		UpdateText ();
	}
	
	public void OnEventLanguageChange(){
		UpdateText();
	}
}
