// Replacement for the ProfanityFilter library (outside code): case-insensitive check against the small English list in wordlist.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ProfanityFilter
{
    public class ProfanityFilter
    {
        sealed class WordList { public List<string> words = new List<string>(); public List<string> allow = new List<string>(); }
        static readonly Lazy<WordList> list = new Lazy<WordList>(Load);

        static WordList Load()
        {
            var asm = typeof(ProfanityFilter).Assembly;
            string name = asm.GetManifestResourceNames().First(n => n.EndsWith("ProfanityFilter.wordlist.json"));
            using var reader = new StreamReader(asm.GetManifestResourceStream(name));
            return JsonConvert.DeserializeObject<WordList>(reader.ReadToEnd());
        }

        /// <summary>True if a listed word appears in the text, as a whole word or inside run-together
        /// words, unless that spot lies inside an allowed word (e.g. "scunthorpe").</summary>
        public bool ContainsProfanity(string term)
        {
            if (string.IsNullOrWhiteSpace(term)) return false;
            string text = term.ToLowerInvariant();
            foreach (string word in list.Value.words)
                for (int i = text.IndexOf(word, StringComparison.Ordinal); i >= 0; i = text.IndexOf(word, i + 1, StringComparison.Ordinal))
                    if (!InsideAllowed(text, i, word.Length)) return true;
            return false;
        }

        static bool InsideAllowed(string text, int start, int length)
        {
            foreach (string ok in list.Value.allow)
                for (int j = text.IndexOf(ok, StringComparison.Ordinal); j >= 0 && j <= start; j = text.IndexOf(ok, j + 1, StringComparison.Ordinal))
                    if (j + ok.Length >= start + length) return true;
            return false;
        }
    }
}
