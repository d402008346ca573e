using MineRia;
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Sybefen.ProductSDK;
using NormeVex;

namespace Sybefen.Chameleon
{
	public class ProductManager : ProductSDK.ProductManager
	{
		public ProductManager()
		{
		}

		public override string ProductName
		{
			get { return "Chameleon"; }
		}

		public override bool UsesConditionalData
		{
			get { return false; }
		}

        public override bool UsesZones
        {
            get { return true; }
        }

		/// <summary>
		/// Index null or 0 yields the bare name, so "^Clone" with index 2 becomes "^Clone[2]" but
		/// with 0 stays "^Clone"; a parsed index of 0 therefore won't round-trip back to 0.
		/// </summary>
		public override string FormatTagName(string baseName, int? index)
		{
			if (index == null || index.Value == 0)
			{
				return baseName;
			}

			var dot = baseName.IndexOf('.');
			if (dot < 0)
			{
				// there is no explicit "property" on the name...assume text
				// ... .text is the default property if nothing is provided...
				return String.Format("{0}[{1}]", baseName, index.Value);
			}

			// The index goes before the first dot, so "^Clone.Now" with index 1 becomes
			// "^Clone[1].Now"; secondPart keeps its leading dot.
			var firstPart = baseName.Substring(0, dot);
			var secondPart = baseName.Substring(dot);
			return String.Format("{0}[{1}]{2}", firstPart, index.Value, secondPart);
		}

		public override bool ParseTagName(string name, out string baseName, out int? index)
		{
			//advanced tag format for chameleon indexed dynamics are
			//^Clone[1].NOW

			int characterCount;
			Match cloneMatch;
			Match propertyMatch;

			// Group 6 holds only the last bracketed number, so "^A[1][2]" parses to index 2. The
			// "!" after "^" is matched but dropped from baseName.
			cloneMatch = Regex.Match(name, @"(^\^)(!)?(\w+)((\[(\d+)\])+)?");
			// This pattern is not anchored, so it can also match inside the clone part; the length
			// check below only holds when the matches don't overlap.
			propertyMatch = Regex.Match(name, @"\.(\w+)((\[(\d+)\])*)?");

			// Matched lengths are summed and compared with the full name, so any unmatched
			// character, such as a space or a dash, makes parsing fail.
			characterCount = cloneMatch.Length;

			//first parse the clone and index
			if (cloneMatch.Success)
			{
				baseName = "^" + cloneMatch.Groups[3];
				var parsedIndex = 0;
				if (Int32.TryParse(cloneMatch.Groups[6].Value, out parsedIndex))
				{
					index = parsedIndex;
				}
				else
				{
					index = null;
				}

				//then recurse the property match to figure out what the rest of the string is
				while (propertyMatch.Success)
				{
					characterCount += propertyMatch.Length;
					baseName += "." + propertyMatch.Groups[1];
					propertyMatch = propertyMatch.NextMatch();
				}

				//then check for bad left over characters
				if (characterCount != name.Length)
				{
					baseName = null;
					index = null;
					return false;
				}

				return true;
			}

			// Only names that don't start with "^" are logged; names rejected for leftover
			// characters above return false silently.
			ErrorLog.Log(ErrorLogType.Error, string.Format("Parsing object name: '{0}' failed.", name));
			baseName = null;
			index = null;
			return false;
		}

		public override UserControl GetPublishControl()
		{
			return new PublishControl(this);
		}

        public virtual bool ValidateTag(string name)
        {
            return false;
        }
	}
}
