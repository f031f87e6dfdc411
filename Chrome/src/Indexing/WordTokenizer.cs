/*
 * Splits text into tokens made of runs of letters and digits, lowercasing each character; any
 * other character ends a token.
 */
using System;
using System.IO;

using Lucene.Net.Analysis;

namespace Chrome.Indexing
{
    public class WordTokenizer : CharTokenizer {
        public WordTokenizer(TextReader reader) : base(reader) {
        }

        protected override Boolean IsTokenChar(char c) {
            return Char.IsLetterOrDigit(c);
        }
        
        protected override char Normalize(char c) {
            return Char.ToLower(c);
        }
    }
}
