/*
 * Replaces a legacy UI Text component with a TextMeshProUGUI on the same GameObject. It carries
 * over the text, color, font size, rect placement, wrapping and alignment. The font cache is
 * static and shared across calls. Every converted Text that uses the same legacy Font therefore
 * gets one shared TMP font asset, built on first use with FallbackFont as its only fallback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UIFromCode;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UIFromCode
{
    // set the fallback font that will be used on any elements we migrate to textmeshpro
    public static class Util {
        
        public static TMP_FontAsset FallbackFont;

        private static Dictionary<Font, TMP_FontAsset> tmpFontCache = new Dictionary<Font, TMP_FontAsset>();

        /// <summary>
        /// Reads every setting first because the Text is destroyed before its replacement is added;
        /// the GameObject reference is kept so the new component lands on the same object.
        /// </summary>
        public static void ConvertToTextMeshPro(Text old) {

            var originalText = old.text;
            var originalColor = old.color;
            var originalAnchoredPosition = old.rectTransform.anchoredPosition;
            var originalSizeDelta = old.rectTransform.sizeDelta;
            var originalFontSize = old.fontSize;
            var originalFont = old.font;
            var ogPivot = old.rectTransform.pivot;

            var go = old.gameObject;
            var alignment = old.alignment;
            var horizontalWrapping = old.horizontalOverflow;
            var verticalWrapping = old.verticalOverflow;

            // DestroyImmediate rather than Destroy, so the Text is already gone when AddComponent
            // runs; both are UI Graphic components and a GameObject holds only one.
            GameObject.DestroyImmediate(old);
            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();

            tmp.text = originalText;
            tmp.color = originalColor;
            // Pivot is restored first so that the anchored position and size set next are measured
            // against the original pivot.
            tmp.rectTransform.pivot = ogPivot;
            tmp.rectTransform.anchoredPosition = originalAnchoredPosition;
            tmp.rectTransform.sizeDelta = originalSizeDelta;
            tmp.fontSize = originalFontSize;
            // Legacy horizontal overflow becomes no wrapping; otherwise text wraps and the
            // vertical mode picks overflow or truncate, e.g. Wrap with Truncate gives wrapped,
            // truncated text.
            if (horizontalWrapping == HorizontalWrapMode.Overflow) {
                tmp.enableWordWrapping = false;
                tmp.overflowMode = TextOverflowModes.Overflow;
            } else {
                tmp.enableWordWrapping = true;
                tmp.overflowMode = verticalWrapping == VerticalWrapMode.Overflow ? TextOverflowModes.Overflow : TextOverflowModes.Truncate;
            }
            // The fallback table is filled only when a font asset is created, so assigning
            // FallbackFont after a font is cached does not change that asset.
            if (!tmpFontCache.ContainsKey(originalFont)) {
                tmpFontCache[originalFont] = TMP_FontAsset.CreateFontAsset(originalFont);
                tmpFontCache[originalFont].fallbackFontAssetTable = new List<TMP_FontAsset>();
                if (FallbackFont != null) {
                    tmpFontCache[originalFont].fallbackFontAssetTable.Add(FallbackFont);
                }
            }

            tmp.font = tmpFontCache[originalFont];

            switch (alignment) {
                case TextAnchor.UpperLeft:
                    tmp.alignment = TextAlignmentOptions.TopLeft;
                    break;
                case TextAnchor.UpperCenter:
                    tmp.alignment = TextAlignmentOptions.Top;
                    break;
                case TextAnchor.UpperRight:
                    tmp.alignment = TextAlignmentOptions.TopRight;
                    break;
                case TextAnchor.MiddleLeft:
                    tmp.alignment = TextAlignmentOptions.Left;
                    break;
                case TextAnchor.MiddleCenter:
                    tmp.alignment = TextAlignmentOptions.Center;
                    break;
                case TextAnchor.MiddleRight:
                    tmp.alignment = TextAlignmentOptions.Right;
                    break;
                case TextAnchor.LowerLeft:
                    tmp.alignment = TextAlignmentOptions.BottomLeft;
                    break;
                case TextAnchor.LowerCenter:
                    tmp.alignment = TextAlignmentOptions.Bottom;
                    break;
                case TextAnchor.LowerRight:
                    tmp.alignment = TextAlignmentOptions.BottomRight;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
