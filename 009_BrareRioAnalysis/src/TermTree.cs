/*
 * Builds a prefix tree from text lines split into tokens and prints it back as a compact term in
 * which shared leading tokens appear once and branches are joined with "+".
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    public class TermTree
    {
	    private TermNode _root = new TermNode();
	    /// <summary>
	    /// Runs of separators create empty tokens, which are stored as keys like any other token.
	    /// </summary>
	    private char[] separators = new char[] {' ', '/', '-' };

		public void Add(string line)
		{
			if (line.Length == 0)
				return;

			// The first token always becomes a child of the root; each following token goes one
			// level deeper.
			var tokens = line.Split(separators);

			// For a new first token the whole path is new; Last() is taken as the entry just
			// added.
			if (!_root.ContainsKey(tokens[0]))
			{
				int index = 0;
				int max = tokens.Length;

				_root.Add(tokens[index], new TermNode());
				var root = _root;

				while ((++index) < max)
				{
					var pair = root.Last();
					pair.Value.Add(tokens[index], new TermNode());
		 
					pair = root.Last();
					root = pair.Value;
				}
			}
			else
			{
				int index = 0;
				int max = tokens.Length;
		
				// Otherwise the existing path is followed as far as it matches and the remaining
				// tokens are added below it.
				TermNode root = _root[tokens[index]];
				while ((++index) < max)
				{
					if (root.ContainsKey(tokens[index]))
					{
						root = root[tokens[index]];
					}
					else
					{
						root.Add(tokens[index], new TermNode());
						var pair = root.Last();
						root = pair.Value;
					}
				}
			}
		}

		/// <summary>
		/// Adding "A B" and "A C" prints "A B+C", and trimming removes the outer spaces.
		/// </summary>
		override public string ToString()
		{
			if (_root.Count > 0)
			{
				StringBuilder sb = new StringBuilder(256);

				_root.StringTo(sb);
				return sb.ToString().Trim();
			}
			return string.Empty;
		}

		public class TermNode : Dictionary<string, TermNode>
		{
			/// <summary>
			/// Writes a space, then each key followed by its subtree, with "+" between siblings and
			/// a space after the last one; leaves write nothing.
			/// </summary>
			public void StringTo(StringBuilder sb)
			{
				if (Count > 0)
				{
					var terms = this.Count;
					var iter = this.GetEnumerator();
					
					sb.Append(" ");
					while (iter.MoveNext())
					{
						sb.Append(iter.Current.Key);
						iter.Current.Value.StringTo(sb);

						if ((--terms) > 0) sb.Append("+");
						else sb.Append(" ");
					}
				}
			}
		}
    }
}
