using System;
using System.Collections.Generic;
using UnityEngine;

// Tells whether a name the player typed (account, guild) holds a word of the bad-word list: the
// text resource "badwords", one word a line, matched anywhere in the name whatever its case.
public static class BadwordsFilter
{
	private const string WORD_LIST_RESOURCE = "badwords";

	private static List<string> s_Words;

	public static bool ContainsBadWords(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		foreach (string word in Words())
		{
			if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	private static List<string> Words()
	{
		if (s_Words == null)
		{
			s_Words = new List<string>();
			TextAsset wordList = Resources.Load<TextAsset>(WORD_LIST_RESOURCE);
			if (wordList != null && wordList.text != null)
			{
				foreach (string line in wordList.text.Split('\n'))
				{
					string word = line.Trim();
					if (word.Length > 0)
					{
						s_Words.Add(word);
					}
				}
			}
		}
		return s_Words;
	}
}
