/*
 * Scans the source text under src for GetText calls and turns each argument into the keys it can
 * yield. A string literal gives itself. A built expression must match one of the regexes in built,
 * which expands it from ContentData.json and from the number of credit lines the live Credits
 * popup holds. The test then requires each key to be non-blank in four languages of
 * LanguageData.json.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// The game's data: every key the code asks SaveController.GetText for is in each language of LanguageData.json.
public class DataTests
{
	/// <summary>
	/// CallerFilePath is filled in at compile time with this source file's path, so src resolves
	/// beside the tests folder whatever the working directory.
	/// </summary>
	static string Src([CallerFilePath] string here = "")
	{
		return Path.Combine(Path.GetDirectoryName(here), "..", "src");
	}

	// the argument of every GetText call in src/, spaces taken out
	static List<string> GetTextArguments(string src)
	{
		List<string> arguments = new List<string>();
		// The "/obj/" and "/bin/" filters match only forward-slash paths.
		foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).Where(f => !f.Contains("/obj/") && !f.Contains("/bin/")))
		{
			string code = File.ReadAllText(file);
			// The lookbehind drops a declaration such as `string GetText(`, so only calls are
			// taken.
			foreach (Match m in Regex.Matches(code, @"(?<!string )\bGetText\s*\("))
			{
				// Counts parentheses from depth 1 just after the opening one; the loop leaves i
				// one past the matching close, e.g. for `GetText(a(b))` it stops after the last
				// `)`.
				int i = m.Index + m.Length;
				for (int depth = 1; depth > 0; i++)
				{
					depth += code[i] == '(' ? 1 : code[i] == ')' ? -1 : 0;
				}
				// Removing whitespace lets the regexes in built match however the call was
				// formatted.
				arguments.Add(Regex.Replace(code.Substring(m.Index + m.Length, i - 1 - m.Index - m.Length), @"\s", ""));
			}
		}
		return arguments;
	}

	[Fact]
	public void EveryTextTheCodeAsksForIsInEveryLanguage()
	{
		string src = Src();
		JObject content = JObject.Parse(File.ReadAllText(Path.Combine(src, "Assets", "Resources", "ContentData.json")));
		JObject languages = JObject.Parse(File.ReadAllText(Path.Combine(src, "Assets", "Resources", "LanguageData.json")));
		string[] players = content["players"].Select(p => (string)p["playerName"]).ToArray();
		string[] levels = content["environments"].Select(e => (string)e["levelName"]).ToArray();
		int creditLines;
		using (Play p = new Play())
		{
			CreditsPopup credits = Array.Find(Scene.Popups, g => g.name == "Credits").GetComponent<CreditsPopup>();
			// The credits keys run from 1 up to the length of the popup's private CreditsText
			// array, read by reflection.
			creditLines = ((SpriteText[])typeof(CreditsPopup).GetField("CreditsText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(credits)).Length;
		}
		// the keys the code builds, by the expression that builds them
		Dictionary<string, IEnumerable<string>> built = new Dictionary<string, IEnumerable<string>>
		{
			{ @"^Players\[.*\]\.playerName\+""_menu_name""$", players.Select(n => n + "_menu_name") },
			{ @"^Players\[.*\]\.playerName\+""_info""$", players.Select(n => n + "_info") },
			{ @"^Environments\[.*\]\.levelName\+""_menu_name""$", levels.Select(n => n + "_menu_name") },
			// InfoPopup: an item is a player or an environment; a player has one info text, an environment four
			{ @"^item\+""_menu_name""$", players.Concat(levels).Select(n => n + "_menu_name") },
			{ @"^item\+""_info""$", players.Select(n => n + "_info") },
			{ @"^item\+""_info_""\+\(i\+1\)\.ToString\(\)$", levels.SelectMany(n => Enumerable.Range(1, 4).Select(i => n + "_info_" + i)) },
			// GameplayUIManager: the high score tabs 0 to 2 but the second
			{ @"^""highscore_""\+\(i\+1\)$", new[] { "highscore_1", "highscore_3" } },
			{ @"^""credits_body_""\+\(a\+1\)$", Enumerable.Range(1, creditLines).Select(i => "credits_body_" + i) },
		};
		HashSet<string> keys = new HashSet<string>();
		foreach (string argument in GetTextArguments(src))
		{
			Match literal = Regex.Match(argument, @"^""([^""]*)""$");
			string rule = built.Keys.FirstOrDefault(r => Regex.IsMatch(argument, r));
			// An argument that is neither a plain literal nor a known built form fails the test
			// instead of being skipped; the first matching rule is used.
			Assert.True(literal.Success || rule != null, "a key built in a way this test does not know: " + argument);
			keys.UnionWith(literal.Success ? new[] { literal.Groups[1].Value } : built[rule]);
		}
		// Guards against a scan that found no calls, which would let the language check pass with
		// nothing checked.
		Assert.NotEmpty(keys);
		foreach (string language in new[] { "english", "german", "dutch", "french" })
		{
			// A key missing from a language reads as null and counts as blank; the failure lists
			// entries as "language: key".
			Assert.Empty(keys.Where(k => string.IsNullOrWhiteSpace((string)languages[language][k])).Select(k => language + ": " + k));
		}
	}
}
