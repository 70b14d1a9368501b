// J6 table parsing and J7 paging and wrapping rules.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Sharing the EngineStatics collection makes xUnit run these tests one at a time with the other
/// tests in that collection, because they set static engine and game state.
/// </summary>
[Collection(EngineStatics.Name)]
public class LocalisationAndWrappingTests
{
	/// <summary>
	/// A null text leaves localisationFile null rather than wrapping an empty TextAsset, which is
	/// the case checked by the NullReferenceException assertion below.
	/// </summary>
	static GameLocalisationData Make(string text, string current, params GameLocalisationData.LanguageData[] languages)
	{
		var data = ScriptableObject.CreateInstance<GameLocalisationData>();
		data.localisationFile = text == null ? null : new TextAsset(text);
		data.currentLanguageCode = current;
		data.languageDatas = new List<GameLocalisationData.LanguageData>(languages);
		return data;
	}

	static GameLocalisationData Table(string current)
	{
		// The header gives the language count and then the codes. Rows end in a mix of "\n" and
		// "\r\n", and "^n" in a cell comes out as a line break. The keys are stored lowercased, so
		// "Hello" is found as "hello" and "BYE" as "bye".
		return Make("2|EN|FR\nHello|Hello^nthere|Bonjour\r\nBYE|Bye|Au revoir\r\n", current,
			new GameLocalisationData.LanguageData { code = "EN" }, new GameLocalisationData.LanguageData { code = "FR" });
	}

	[Fact]
	public void Setup_ParsesTheTableAndTheToggleCyclesLanguages()
	{
		var data = Table("FR");
		data.Setup();
		Assert.Equal(2, data.NumLanguages);
		Assert.Equal(1, data.CurrentLanguageIndex);
		Assert.Equal("Bonjour", data.GetLocalisedText("hello"));
		data.NextLanguage();
		Assert.Equal("EN", data.GetCurrentLanguageCode());
		Assert.Equal("Hello\nthere", data.GetLocalisedText("hello"));
		Assert.Equal("Bye", data.GetLocalisedText("bye"));
		// The first NextLanguage went from FR (index 1) to EN (index 0), so the order wraps. This
		// second call brings it back to index 1.
		data.NextLanguage();
		Assert.Equal(1, data.CurrentLanguageIndex);
	}

	[Fact]
	public void Setup_KeysLowercaseMissingKeysAndErrors()
	{
		// "DE" matches no language code, so Setup falls back to index 0.
		var data = Table("DE");
		data.Setup();
		Assert.Equal(0, data.CurrentLanguageIndex);
		// Lookups are not lowercased. The stored key is "bye", so "BYE" misses, and the message
		// gives the language index and the key as passed.
		Assert.Equal("MISSING TRANSLATION 0 | BYE", data.GetLocalisedText("BYE"));
		// Setup cannot be run twice on the same data.
		Assert.Throws<ArgumentException>(() => data.Setup());

		// The last row has no line ending, so it is not read and its key reports as missing.
		var unterminated = Make("1|EN\nfirst|One\nlast|Two", "EN", new GameLocalisationData.LanguageData { code = "EN" });
		unterminated.Setup();
		Assert.Equal("One", unterminated.GetLocalisedText("first"));
		Assert.Equal("MISSING TRANSLATION 0 | last", unterminated.GetLocalisedText("last"));

		Assert.Throws<NullReferenceException>(() => Make(null, "EN").Setup());
	}

	[Fact]
	public void Subtitles_PagesBySentenceLengthAndWraps()
	{
		// With "." as separator and a limit of 10, "Aaa bbb." and "Ccc ddd." fill the first page
		// and "Eee?" goes to the next.
		var data = Make("1|EN\nline|Aaa bbb. Ccc ddd. Eee?\n", "EN", new GameLocalisationData.LanguageData {
			code = "EN", sentenceSeperator = ".", maxSubtitleSentenceLength = 10, maxSubtitleCharsPerLine = 10, subtitleTimeDivider = 15.5f });
		data.Setup();
		// GameController.localisationData is static, so the finally block puts the old value back
		// for later tests.
		var saved = GameController.localisationData;
		GameController.localisationData = data;
		try {
			var go = new GameObject("subtitles");
			var subtitles = go.AddComponent<Subtitles>();
			subtitles.textMesh = go.AddComponent<TextMesh>();
			// The component starts disabled so the check after DisplayText shows that DisplayText
			// switches it on.
			subtitles.enabled = false;

			subtitles.DisplayText("line");
			// The chunk that overflows stays on the page it closes; "?" keeps its own ending.
			Assert.Equal("\nAaa bbb.\nCcc ddd.", subtitles.textMesh.text);
			Assert.True(subtitles.enabled);
			// Each UpdateText shows the next page. After the last page the text is empty and the
			// component turns itself off.
			subtitles.UpdateText();
			Assert.Equal("\nEee?", subtitles.textMesh.text);
			subtitles.UpdateText();
			Assert.Equal("", subtitles.textMesh.text);
			Assert.False(subtitles.enabled);
		} finally {
			GameController.localisationData = saved;
		}
	}

	/// <summary>
	/// A spaceless word longer than the limit is cut every max characters. Full-width "，" and "。"
	/// end a line, a long word between spaces stays whole, and "\n" forces a break.
	/// </summary>
	[Theory]
	[InlineData("abcdefghij", 4, "abcd|efgh|ij")]
	[InlineData("the quick brown fox", 10, "the quick|brown fox")]
	[InlineData("ab，cd。ef gh", 5, "ab，|cd。|ef gh")]
	[InlineData("ab cdefgh ij", 4, "ab|cdefgh|ij")]
	[InlineData("one two\nthree", 20, "one two|three")]
	public void WordWrap_Rules(string input, int max, string expected)
	{
		Assert.Equal(expected.Split('|'), Subtitles.WordWrap(input, max));
	}

	[Fact]
	public void BreakLine_BreaksAtTheFirstSpaceAfterTheLimit()
	{
		// The break goes at the first space at or past index 5, which is index 7. The remainder
		// "ccc dd" has no space at or past index 5, so it stays whole.
		Assert.Equal("aaa bbb" + Environment.NewLine + "ccc dd", LocalisableText.BreakLine("aaa bbb ccc dd", 5));
	}
}
