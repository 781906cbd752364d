/*
 * These tests start the game with a server, which is stopped in finally, and check translated
 * text. They check lookups on Localization and what LocalizeText, LocalizeSmartText, credits,
 * tutorial and notification text end up showing. Lookups of missing keys come back as "#" plus the
 * key, and several tests use that prefix to catch untranslated text. The parser and layout tests
 * skip the server; they only reset the engine and inspect SmartTextParser's tag list and
 * SmartTextGenerator's glyphs.
 */
using System.Collections.Generic;
using Game.Tests;
using MelriLor.UI;
using UnityEngine;
using Xunit;

/// <summary>
/// Translated text through LocalizeText and LocalizeSmartText over the shipped tables, and the rich-text rules.
/// </summary>
[Collection("Engine")]
public class LocalizationTests
{
	/// <summary>
	/// SmartTextParser.Parse fills a list the caller supplies, so this wraps it with a fresh one.
	/// </summary>
	static List<SmartTextParser.Tag> Parse(string text)
	{
		var tags = new List<SmartTextParser.Tag>();
		SmartTextParser.Parse(text, tags);
		return tags;
	}

	[Fact]
	public void LabelsShowTheirKeysTranslatedWithParameters()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			GameObject label = new GameObject("Label");
			UnityEngine.UI.Text text = label.AddComponent<UnityEngine.UI.Text>();
			text.text = "OK";
			label.AddComponent<LocalizeText>();
			// One frame lets LocalizeText run; the assertion shows the label still reads "OK"
			// afterwards.
			Engine.RunFrames(1);
			Assert.Equal("OK", text.text);
			// The table text "ID: {0}" is formatted with 42 to give "ID: 42", while GetText
			// returns the key rather than the shown text.
			text.SetText("FENBELIO_ID", 42);
			Assert.Equal("ID: 42", text.text);
			Assert.Equal("FENBELIO_ID", text.GetText());
			text.SetText("MAP_DIFFICULTY", "Hard");
			Assert.Equal("Hard", text.text);

			GameObject rich = new GameObject("Rich");
			SmartText smart = rich.AddComponent<SmartText>();
			rich.AddComponent<LocalizeSmartText>().Key = "NODE_1";
			Engine.RunFrames(1);
			Assert.Equal("Gate", smart.cachedSmartTextGenerator.Text);
			// Markup inside a parameter is parsed after formatting: "ID: {0}" with "<b>7</b>"
			// shows "ID: 7", and glyph 4 (I, D, :, space, 7) is the bold 7.
			smart.SetText("FENBELIO_ID", "<b>7</b>");
			Assert.Equal("ID: 7", smart.cachedSmartTextGenerator.Text);
			Assert.True(smart.cachedSmartTextGenerator.Glyphs[4].Bold);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void LookupTakesTheGameTableThenTheBaseOneAndMarksMissingKeys()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			Localization localization = Localization.Instance;
			Assert.Equal("english", localization.CurrentLanguage);
			Assert.Equal("Gate", localization.Translate("NODE_1"));
			Assert.Equal("Retry", localization.Translate("RESUBMIT"));
			// A missing key comes back as "#" plus the key, with or without a parameter, while
			// TryTranslate returns false and a null result.
			Assert.Equal("#NO_SUCH_KEY", localization.Translate("NO_SUCH_KEY"));
			Assert.Equal("#NO_SUCH_KEY", localization.TranslateWithParameter("NO_SUCH_KEY", 1));
			string result;
			Assert.False(localization.TryTranslate("NO_SUCH_KEY", out result));
			Assert.Null(result);
			// Translate without parameters leaves the {0} placeholder as it is.
			Assert.Equal("ID: {0}", localization.Translate("FENBELIO_ID"));
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>
	/// The credits screen lists the shipped credits between its header and footer, titles from the text table.
	/// </summary>
	[Fact]
	public void TheCreditsScreenListsTheShippedCredits()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			CreditsDatabase credits = Resources.Load<CreditsDatabase>("CreditsDatabase");
			GameObject screen = Object.Instantiate(Resources.Load<GameObject>("Credits/Credits"));
			Transform content = screen.GetComponent<UnityEngine.UI.ScrollRect>().content;

			// The 2 extra children are the header and footer, so the first entry sits at child 1.
			Assert.Equal(credits.Entries.Count + 2, content.childCount);
			Assert.Equal(Localization.Instance.Translate(credits.Entries[0].Text), content.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);
			// Entry 0 must appear translated, while entry 1 must appear exactly as its raw Text.
			Assert.Equal(credits.Entries[1].Text, content.GetChild(2).GetComponent<UnityEngine.UI.Text>().text);
			// No text starting with "#" means no credit line hit a missing key.
			Assert.DoesNotContain(content.GetComponentsInChildren<UnityEngine.UI.Text>(), text => text.text.StartsWith("#"));
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>
	/// The step the name entry shows before the fifth battle, as shipped: its line comes from the text table, and
	/// the next tap ends it.
	/// </summary>
	[Fact]
	public void AShippedTutorialStepShowsItsLinesAndEnds()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			MelriLor.Core.Singleton<TutorialManager>.Instance.Init();
			TutorialView view = TestGame.Make<TutorialView>();
			view.gameObject.SetActive(true);
			TutorialStep step = Resources.Load<TutorialStep>("TutorialSteps/Identity");

			TutorialManager.ExecuteStep(step, null);
			// The dialogue is checked only after the delay panel has hidden.
			TestGame.RunUntil(() => !view.DelayPanel.activeSelf);
			Assert.Equal(Localization.Instance.Translate(step.DialogueKeys[0]), view.Dialogue.text);
			Assert.DoesNotContain("#", view.Dialogue.text);
			// A single click ends the step, so the view stops viewing.
			view.Click();
			Assert.False(view.Viewing);
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>
	/// Going to the background schedules the reminders, with their texts from the table.
	/// </summary>
	[Fact]
	public void PausingTheGameSchedulesRemindersWithTheirTexts()
	{
		StandIn.Server.StandInServer server = TestGame.StartHost();
		try
		{
			// Reports the app going to the background, which triggers reminder scheduling.
			Engine.SendApplicationPause(true);
			var platform = (MelriLor.Notifications.Platform.StandaloneLocalNotificationsPlatform)MelriLor.Notifications.LocalNotifications.Instance.Platform;

			// The reminder with ID 20000 is checked by its title; the next check covers every
			// scheduled title and message.
			MelriLor.Notifications.LocalNotification reminder = platform.Scheduled.Find(n => n.ID == 20000);
			Assert.Equal(Localization.Instance.Translate("3_DAY_NOTIF_TITLE"), reminder.Title);
			Assert.DoesNotContain(platform.Scheduled, n => n.Title.StartsWith("#") || n.Message.StartsWith("#"));
			Assert.Empty(Engine.Exceptions);
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>
	/// The texts the boot, settings and account screens show are in the shipped tables.
	/// </summary>
	[Fact]
	public void TheBootSettingsAndAccountTextsAreShipped()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			Localization localization = Localization.Instance;
			string text;
			// The current language's own title is also looked up as a key, so it must be in the
			// table too.
			foreach (string key in new[] { "CONTACTING_SERVER", "Login failed", "GFX_POPUP_MSG", "GFX_LOW", "GFX_HIGH", "RESTART_NOW", "ARE_YOU_SURE", "CLOUD_CONFLICT_CONFIRM_BODY", "SOCIAL_SIGNIN_GOOGLEPLAY_CLOUDSAVES", "SOCIAL_SIGNIN_GOOGLEPLAY_ACHIEVEMENTS", "NODE_05_NUF_04", localization.GetLanguageDetail(localization.CurrentLanguage).Title })
			{
				// The key is passed as the failure message, so a failing run names the missing
				// key.
				Assert.True(localization.TryTranslate(key, out text), key);
			}
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void ParserFindsNestedAndSelfClosingTags()
	{
		// In this string "<b>" starts at index 1 and its content at 4; the tags come out as b
		// open, i open, i close, b close, img.
		List<SmartTextParser.Tag> tags = Parse("a<b>b<i>c</i></b><img=gold/>");
		Assert.Equal(5, tags.Count);
		Assert.Equal(SmartTextParser.TagType.Bold, tags[0].Type);
		Assert.Equal(SmartTextParser.TagMode.Opening, tags[0].Mode);
		Assert.Equal(1, tags[0].TagStart);
		Assert.Equal(4, tags[0].ContentStart);
		Assert.Equal(SmartTextParser.TagMode.Closing, tags[2].Mode);
		Assert.Equal(SmartTextParser.TagType.Image, tags[4].Type);
		Assert.Equal(SmartTextParser.TagMode.SelfClosing, tags[4].Mode);
		// The value is read from the original string starting at the tag's AttributeStart.
		Assert.Equal("gold", SmartTextParser.GetAttributeValue("a<b>b<i>c</i></b><img=gold/>", tags[4].AttributeStart));
	}

	[Fact]
	public void ParserDropsEveryTagWhenNestingIsWrongAndIgnoresUnknownTags()
	{
		// Crossed nesting, an unclosed tag, an unknown name and an img without "/" each give no
		// tags, while "<lt/>" gives one.
		Assert.Empty(Parse("<b><i>x</b></i>"));
		Assert.Empty(Parse("<b>x"));
		Assert.Empty(Parse("<bold>x</bold>"));
		Assert.Empty(Parse("<img=gold>"));
		Assert.Single(Parse("<lt/>"));
	}

	[Fact]
	public void SmartTextLaysOutStyledCharactersAndImages()
	{
		Engine.Reset();
		SmartText text = new GameObject("Text").AddComponent<SmartText>();
		text.color = Color.white;
		text.text = "<img=damage/> <c=#FF0000><b>12</b></c> <s=2>x</s><lt/>";

		SmartTextGenerator generator = text.cachedSmartTextGenerator;
		// The image takes glyph 0 but adds no character to Text, so 6 characters give 7 glyphs.
		// Glyph 2 is the bold red "1", glyph 4 is the plain white space after "12", glyph 5 is "x"
		// at scale 2, and "<lt/>" shows as "<".
		Assert.Equal(" 12 x<", generator.Text);
		Assert.Equal(7, generator.CharacterCount);
		Assert.Equal("damage", generator.Glyphs[0].Image);
		Assert.True(generator.Glyphs[2].Bold);
		Assert.Equal(new Color(1f, 0f, 0f, 1f), generator.Glyphs[2].Color);
		Assert.False(generator.Glyphs[4].Bold);
		Assert.Equal(Color.white, generator.Glyphs[4].Color);
		Assert.Equal(2f, generator.Glyphs[5].Scale);

		text.text = "<b>unclosed";
		// With no tags accepted, the markup is shown literally.
		Assert.Equal("<b>unclosed", text.cachedSmartTextGenerator.Text);
	}

	[Fact]
	public void FadeRevealsCharactersInOrder()
	{
		Engine.Reset();
		GameObject go = new GameObject("Text");
		SmartText text = go.AddComponent<SmartText>();
		SmartTextFadeFX fade = go.AddComponent<SmartTextFadeFX>();
		text.text = "abcdef";
		Engine.RunFrames(1);

		Assert.Equal(9f, fade.FullyVisibleOffset);
		// At offset 3, glyph 0 is fully opaque, glyph 3 fully transparent, and alpha drops from
		// glyph 1 to glyph 2.
		fade.FadeOffset = 3f;
		// Refresh applies the new offset to the glyph colours read below.
		fade.Refresh();
		List<SmartTextGenerator.Glyph> glyphs = text.cachedSmartTextGenerator.Glyphs;
		Assert.Equal(1f, glyphs[0].Color.a);
		Assert.Equal(0f, glyphs[3].Color.a);
		Assert.True(glyphs[1].Color.a > glyphs[2].Color.a);
	}
}
