/*
 * Makes up names that sound like the sample names (the viking name lists): a Markov chain of the
 * given order learns which letter follows each run of letters in the samples, and NextName walks it
 * from the start of a sample name until a name ends. Names shorter than the minimum length, longer
 * than the longest sample, or already given out or among the samples are drawn again.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class MarkovNameGenerator
{
	private const char END = '\0';
	private const int MAX_ATTEMPTS = 1000;

	private readonly int m_order;
	private readonly int m_minLength;
	private readonly int m_maxLength;
	private readonly List<string> m_starts = new List<string>();
	private readonly Dictionary<string, List<char>> m_chains = new Dictionary<string, List<char>>();
	private readonly HashSet<string> m_samples = new HashSet<string>();
	private readonly HashSet<string> m_used = new HashSet<string>();

	public MarkovNameGenerator(IEnumerable<string> sampleTexts, int order, int minLength)
	{
		m_order = Math.Max(1, order);
		m_minLength = Math.Max(1, minLength);

		foreach (string text in sampleTexts)
		{
			foreach (string name in SplitNames(text))
			{
				if (name.Length < m_order)
				{
					continue;
				}
				m_samples.Add(name);
				m_maxLength = Math.Max(m_maxLength, name.Length);
				m_starts.Add(name.Substring(0, m_order));
				string chain = name + END;
				for (int i = 0; i + m_order < chain.Length; i++)
				{
					string key = chain.Substring(i, m_order);
					List<char> next;
					if (!m_chains.TryGetValue(key, out next))
					{
						next = new List<char>();
						m_chains[key] = next;
					}
					next.Add(chain[i + m_order]);
				}
			}
		}
	}

	public string NextName()
	{
		string name = string.Empty;
		for (int attempt = 0; attempt < MAX_ATTEMPTS; attempt++)
		{
			name = MakeName();
			if (name.Length >= m_minLength && !m_used.Contains(name) && !m_samples.Contains(name))
			{
				break;
			}
		}
		m_used.Add(name);
		return name.Length > 0 ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
	}

	private string MakeName()
	{
		if (m_starts.Count == 0)
		{
			return string.Empty;
		}

		StringBuilder name = new StringBuilder(m_starts[UnityEngine.Random.Range(0, m_starts.Count)]);
		while (name.Length < m_maxLength)
		{
			List<char> next;
			if (!m_chains.TryGetValue(name.ToString(name.Length - m_order, m_order), out next))
			{
				break;
			}
			char letter = next[UnityEngine.Random.Range(0, next.Count)];
			if (letter == END)
			{
				break;
			}
			name.Append(letter);
		}
		return name.ToString();
	}

	/// <summary>
	/// The words of a sample text, in lower case: runs of letters (and apostrophes) between any
	/// other characters.
	/// </summary>
	private static IEnumerable<string> SplitNames(string text)
	{
		StringBuilder word = new StringBuilder();
		foreach (char c in text + " ")
		{
			if (char.IsLetter(c) || c == '\'')
			{
				word.Append(char.ToLowerInvariant(c));
			}
			else if (word.Length > 0)
			{
				yield return word.ToString();
				word.Length = 0;
			}
		}
	}
}
