/*
 * Turns &name; glyph tags in text into TextMeshPro sprite rich-text tags, and builds such tags.
 * Text is split on the tag pattern, and each tag piece is handed to the screen manager for
 * replacement. The sprite asset the manager reports is passed back through the ref parameter.
 * Sprite tags are built as format templates with two open slots, {0} for the sprite asset name and
 * {1} for a color, which the Clear and Set helpers fill later.
 */
using System.Text;
using System.Text.RegularExpressions;
using Briteto;
using TMPro;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
	public static class BritetoGlyphTagUtils
	{
		/// <summary>
		/// The capture group makes Regex.Split keep each matched tag as its own element, e.g.
		/// "Press &amp;Jump; now" splits into "Press ", "&amp;Jump;" and " now".
		/// </summary>
		static readonly Regex RegexGlyphTag = new Regex("(&[^&;]+;)");
		static readonly string TMPSpriteTagStart = "<sprite{0}";
		static readonly string TMPSpriteNameTag = " name=\"{0}\"";
		static readonly string TMPSpriteTagEnd = "{1}>";
		static readonly string TMPSpriteAssetNameTag = "=\"{0}\"";
		static readonly string TMPSpriteColorHTMLTag = " color=#{0}";
		public static readonly string FallbackSpriteAssetName = "Unknown";
		public static readonly string FallbackSpriteName = "Unknown";

		/// <summary>
		/// Returns an unfilled template: spriteName "A" gives &lt;sprite{0} name="A"{1}&gt;, which
		/// a Clear or Set helper must format before TextMeshPro can use it.
		/// </summary>
		public static string AddRichTextSpriteTagByName(string spriteName)
		{
			return string.Format("{0}{1}{2}",
				TMPSpriteTagStart,
				string.Format(TMPSpriteNameTag, spriteName),
				TMPSpriteTagEnd);
		}
		public static void AddRichTextSpriteTagByName(StringBuilder stringBuilder, string spriteName)
		{
			stringBuilder.Append(TMPSpriteTagStart);
			stringBuilder.AppendFormat(TMPSpriteNameTag, spriteName);
			stringBuilder.Append(TMPSpriteTagEnd);
		}
		public static void AddUnknownGlyphAction(
			StringBuilder stringBuilder,
			string glyphActionId,
			string spriteName, string spriteAssetName)
		{
			// Logs the miss and writes a fallback sprite tag, so the text still shows a
			// placeholder.
			Debug.LogWarningFormat("Unknown sprite: {0}.{1} (&{2};)", spriteAssetName, spriteName, glyphActionId);
			stringBuilder.AppendFormat("<sprite=\"{0}\" name=\"{1}\">", FallbackSpriteName, FallbackSpriteAssetName);
		}
		public static void AddUnknownGlyphAction(
			StringBuilder stringBuilder,
			string glyphActionId = null,
			string spriteAssetName = null)
		{
			Debug.LogWarningFormat("Unknown sprite: {0}.{1}", spriteAssetName, glyphActionId);
			stringBuilder.AppendFormat("<sprite=\"{0}\" name=\"{1}\">", FallbackSpriteName, FallbackSpriteAssetName);
		}

		public static string ParseGlyphTags(string text, ref TMP_SpriteAsset spriteAsset, Color? spriteColor = null)
		{
			if (RegexGlyphTag == null || text == null)
				return text;

			var splitText = RegexGlyphTag.Split(text);
			var tagCount = splitText.Length;
			// A single element means the pattern did not match, so the original string is returned
			// unchanged.
			if (tagCount <= 1)
			{
				return text;
			}
			else
			{
				var stringBuilder = new StringBuilder();
				for (int i = 0; i < tagCount; i++)
				{
					// Pieces are appended in order; an empty piece from a tag at either end adds
					// nothing.
					ConvertGlyphTag(stringBuilder, splitText[i], ref spriteAsset, spriteColor);
				}
				return stringBuilder.ToString();
			}
		}

		static bool ConvertGlyphTag(StringBuilder stringBuilder, string text, ref TMP_SpriteAsset spriteAsset, Color? spriteColor)
		{
			if (RegexGlyphTag.IsMatch(text))
			{
				// Strips the leading & and trailing ;, so "&Jump;" becomes "Jump".
				var glyphAction = text.Substring(1, text.Length - 2);
				TMP_SpriteAsset newSpriteAsset;
				if (BritetoScreenManager.ReplaceControllerGlyphAction(out newSpriteAsset, stringBuilder, glyphAction, spriteColor))
				{
					if (newSpriteAsset != null)
					{
						// A later tag's asset overwrites an earlier one, so after parsing the ref
						// holds the last non-null asset reported.
						spriteAsset = newSpriteAsset;
					}
				}
				else
				{
					// An unresolved tag stays visible, in red, with its original text.
					stringBuilder.AppendFormat("<color=\"red\">{0}</color>", text);
					return false;
				}
			}
			else
			{
				stringBuilder.Append(text);
			}

			return true;
		}

		public static string ClearGlyphRichTextTagParams(string spriteTag)
		{
			// Fills both slots with nothing: <sprite{0} name="A"{1}> becomes <sprite name="A">.
			return string.Format(spriteTag, string.Empty, string.Empty);
		}

		public static string SetGlyphRichTextTagParams(string spriteTag, string spriteAssetName)
		{
			return string.Format(spriteTag,
				string.IsNullOrEmpty(spriteAssetName) ? string.Empty :
				string.Format(TMPSpriteAssetNameTag, spriteAssetName),
				string.Empty);
		}

		public static string SetGlyphRichTextTagParams(string spriteTag, string spriteAssetName, Color? color)
		{
			// With asset "Icons" and opaque white this gives <sprite="Icons" name="A"
			// color=#FFFFFFFF>; a null or empty asset name, or a null color, leaves that slot
			// empty.
			return string.Format(spriteTag,
				string.IsNullOrEmpty(spriteAssetName) ? string.Empty :
				string.Format(TMPSpriteAssetNameTag, spriteAssetName),
				color == null ? string.Empty :
				string.Format(TMPSpriteColorHTMLTag, ColorUtility.ToHtmlStringRGBA(color.Value)));
		}


		public static void ClearGlyphRichTextTagParams(StringBuilder stringBuilder, string spriteTag)
		{
			// These StringBuilder overloads append the same text the string versions above return.
			stringBuilder.AppendFormat(spriteTag, string.Empty, string.Empty);
		}

		public static void SetGlyphRichTextTagParams(StringBuilder stringBuilder, string spriteTag, string spriteAssetName)
		{
			stringBuilder.AppendFormat(spriteTag,
				string.IsNullOrEmpty(spriteAssetName) ? string.Empty :
				string.Format(TMPSpriteAssetNameTag, spriteAssetName),
				string.Empty);
		}

		public static void SetGlyphRichTextTagParams(StringBuilder stringBuilder, string spriteTag, string spriteAssetName, Color? color)
		{
			stringBuilder.AppendFormat(spriteTag,

				string.IsNullOrEmpty(spriteAssetName) ? string.Empty :
				string.Format(TMPSpriteAssetNameTag, spriteAssetName),

				color == null ? string.Empty :
				string.Format(TMPSpriteColorHTMLTag, ColorUtility.ToHtmlStringRGBA(color.Value)));
		}
	}
}
