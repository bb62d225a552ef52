/*
 * Turns a list of story elements into one self-contained HTML page and writes it to disk.
 * ExportToHtml writes the head with inline CSS, then one story-row block per element in list
 * order, then an inline script. Each block's layout is picked from the element's DivClass. Images
 * and portraits are fetched through the shared image cache and embedded as base64 PNG data URLs,
 * so the page needs no external files, and image box heights are computed from each texture's
 * aspect ratio. All story text and character names pass through EscapeHtml before they reach the
 * markup.
 */
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    public class StoryHtmlExporter : IStoryHtmlExporter
    {
        /// <summary>
        /// Source of every texture embedded in the page; base64 encoding and height calculation
        /// both fetch through it, and both use the same fallback key when a path misses.
        /// </summary>
        private readonly IImageCache ImageCache;

        public StoryHtmlExporter(IImageCache imageCache)
        {
            ImageCache = imageCache;
        }

        /// <summary>
        /// Builds the whole document in memory and writes it in a single call at the end, so if an
        /// exception stops any element no file is written by this export. WriteAllTextAsync
        /// overwrites an existing file at filePath and writes UTF-8, which matches the meta
        /// charset.
        /// </summary>
        public async Task ExportToHtml(string filePath, IReadOnlyList<StoryElementView> storyElements)
        {
            StringBuilder html = new();

            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html>");
            html.AppendLine("<head>");
            html.AppendLine("<meta charset=\"UTF-8\">");
            html.AppendLine("<title>Story Export</title>");
            html.AppendLine(GetCssStyles());
            html.AppendLine("</head>");
            html.AppendLine("<body>");
            html.AppendLine("<div class=\"story-container\">");

            // Elements are awaited one at a time, so rows appear in the same order as the input
            // list; an empty list still yields a complete page with an empty container.
            foreach (StoryElementView element in storyElements)
            {
                html.AppendLine(await GenerateStoryElementHtml(element));
            }

            html.AppendLine("</div>");
            html.AppendLine(GetJavaScript());
            html.AppendLine("</body>");
            html.AppendLine("</html>");

            await File.WriteAllTextAsync(filePath, html.ToString());
        }

        private string GetJavaScript()
        {
            // On first load each portrait is redrawn into a 128x128 canvas, the size
            // .character-portrait uses in the CSS, and swapped for the canvas PNG. The once option
            // matters because assigning img.src fires load again and would otherwise redraw
            // endlessly.
            return @"<script>
                // Apply smooth scaling to character portraits
                window.addEventListener('DOMContentLoaded', function() {
                    const portraits = document.querySelectorAll('.character-portrait img');
                    portraits.forEach(img => {
                        img.addEventListener('load', function() {
                            // Create a canvas for smooth downscaling
                            const canvas = document.createElement('canvas');
                            const ctx = canvas.getContext('2d');

                            // Set canvas size to target size
                            canvas.width = 128;
                            canvas.height = 128;

                            // Enable smoothing
                            ctx.imageSmoothingEnabled = true;
                            ctx.imageSmoothingQuality = 'high';

                            // Draw the image scaled down
                            ctx.drawImage(img, 0, 0, 128, 128);

                            // Replace the image src with the canvas data
                            img.src = canvas.toDataURL('image/png');
                        }, { once: true });
                    });
                });
            </script>";
        }

        private string GetCssStyles()
        {
            // Class names here must stay in step with the strings the Generate methods emit. The
            // tooltip rule shows a character's data-tooltip text in a box above the card on hover.
            // image-container is position: relative so the absolutely placed characters-container
            // anchors to its bottom-right corner.
            return @"<style>
                :root {
                    --primary-background-color: #11171E;
                    --secondary-background-color: #080B0F;
                    --border-color: #9F8B6C;
                    --primary-text-color: #F3F4F6;
                    --secondary-text-color: #D1D5DB;
                    --tertiary-text-color: #9CA3AF;
                }

                body {
                    background-color: var(--secondary-background-color);
                    font-family: Arial, sans-serif;
                    color: var(--secondary-text-color);
                    margin: 0;
                    padding: 20px;
                }

                .story-container {
                    max-width: 832px;
                    margin: 0 auto;
                }

                .story-row {
                    margin-bottom: 16px;
                    background-color: var(--primary-background-color);
                    border: 1px solid var(--border-color);
                    border-radius: 5px;
                    padding: 16px;
                    box-shadow: 0 2px 8px rgba(0, 0, 0, 0.3);
                }

                .text-and-image {
                    display: flex;
                    flex-direction: row;
                    align-items: center;
                }

                .text-and-image.reverse {
                    flex-direction: row-reverse;
                }

                .text-column {
                    flex: 1;
                    padding-right: 16px;
                    display: flex;
                    flex-direction: column;
                    justify-content: center;
                }

                .text-column.full-width {
                    padding-right: 0;
                    width: 100%;
                }

                .image-container {
                    background-size: cover;
                    background-position: center;
                    border-radius: 4px;
                    position: relative;
                    image-rendering: smooth;
                    image-rendering: -webkit-optimize-contrast;
                    -ms-interpolation-mode: bicubic;
                }

                .image-container.full {
                    width: 100%;
                    margin-bottom: 16px;
                }

                .image-container.side {
                    width: 400px;
                    flex-shrink: 0;
                }

                .image-container.side-small {
                    width: 200px;
                    flex-shrink: 0;
                }

                .story-text {
                    font-size: 16px;
                    line-height: 1.5;
                    color: var(--secondary-text-color);
                    margin: 0;
                }

                .story-text.bottom {
                    margin-top: 16px;
                }

                .characters-container {
                    display: flex;
                    justify-content: flex-end;
                    align-items: center;
                    position: absolute;
                    bottom: 8px;
                    right: 8px;
                    gap: 8px;
                }

                .threat-characters-container {
                    display: flex;
                    justify-content: center;
                    align-items: center;
                    margin-bottom: 16px;
                    gap: 8px;
                }

                .character-element {
                    display: flex;
                    flex-direction: column;
                    align-items: center;
                    background-color: var(--secondary-background-color);
                    border: 1px solid var(--border-color);
                    border-radius: 4px;
                    padding: 4px;
                    position: relative;
                }

                .character-element[data-tooltip]:hover::after {
                    content: attr(data-tooltip);
                    position: absolute;
                    bottom: 100%;
                    left: 50%;
                    transform: translateX(-50%);
                    padding: 8px 12px;
                    background-color: var(--primary-background-color);
                    color: var(--primary-text-color);
                    font-size: 14px;
                    line-height: 1.4;
                    white-space: normal;
                    width: 280px;
                    min-width: 280px;
                    border-radius: 5px;
                    border: 1px solid var(--border-color);
                    box-shadow: 0 4px 12px rgba(0, 0, 0, 0.5);
                    z-index: 1000;
                    pointer-events: none;
                    margin-bottom: 8px;
                }

                .character-portrait {
                    width: 128px;
                    height: 128px;
                    border-radius: 4px;
                    margin-bottom: 4px;
                    overflow: hidden;
                    position: relative;
                }

                .character-portrait img {
                    display: block;
                    width: 128px;
                    height: 128px;
                    object-fit: cover;
                    object-position: center;
                    rendering: optimizeQuality;
                    -webkit-font-smoothing: antialiased;
                    -moz-osx-font-smoothing: grayscale;
                    will-change: transform;
                }

                .character-name {
                    font-size: 12px;
                    color: var(--tertiary-text-color);
                    text-align: center;
                    max-width: 128px;
                    overflow: hidden;
                    text-overflow: ellipsis;
                    white-space: nowrap;
                }
            </style>";
        }

        /// <summary>
        /// Wraps one element in a story-row div and chooses its inner layout from DivClass; an
        /// unrecognised value is logged and rendered as plain text, so no element is dropped from
        /// the export.
        /// </summary>
        private async Task<string> GenerateStoryElementHtml(StoryElementView element)
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<div class=\"story-row\">");

            switch (element.DivClass)
            {
                case "image-full":
                    html.AppendLine(await GenerateImageFullHtml(element));
                    break;
                case "image-side":
                    html.AppendLine(await GenerateImageSideHtml(element));
                    break;
                case "image-side-small":
                    html.AppendLine(await GenerateImageSideSmallHtml(element));
                    break;
                case "text-only":
                    html.AppendLine(GenerateTextOnlyHtml(element));
                    break;
                default:
                    Debug.LogWarning($"Unknown divClass: {element.DivClass}");
                    html.AppendLine(GenerateTextOnlyHtml(element));
                    break;
            }

            html.AppendLine("</div>");

            return html.ToString();
        }

        /// <summary>
        /// Full-width layout: the image is a CSS background on a box whose height is computed for
        /// an 800px width, with character portraits overlaid inside it, and the text follows below
        /// the box.
        /// </summary>
        private async Task<string> GenerateImageFullHtml(StoryElementView element)
        {
            StringBuilder html = new StringBuilder();

            string imageBase64 = await GetImageAsBase64(element.ImageSrc);
            // Example: a 1024x768 texture gives 768 * 800 / 1024 = 600, so the box is 600px tall;
            // background-size: cover fills it when the rendered width differs from 800.
            int calculatedHeight = await CalculateImageHeight(element.ImageSrc, 800);
            // If no image can be encoded the base64 part is empty, and the box keeps its computed
            // height but shows no picture.
            html.AppendLine($"<div class=\"image-container full\" style=\"height: {calculatedHeight}px; background-image: url('data:image/png;base64,{imageBase64}');\">");

            // Add character portraits if they exist
            if (element.StoryCharacters.Length > 0)
            {
                // The CSS positions this row of portraits absolutely, so it sits over the image's
                // bottom-right corner rather than below it.
                html.AppendLine("<div class=\"characters-container\">");
                foreach (VisibleStoryElementView character in element.StoryCharacters)
                {
                    html.AppendLine(await GenerateCharacterHtml(character));
                }
                html.AppendLine("</div>");
            }

            html.AppendLine("</div>");

            // The text paragraph comes after the image box but still inside the same story-row.
            html.AppendLine($"<p class=\"story-text\">{EscapeHtml(element.Text)}</p>");

            return html.ToString();
        }

        /// <summary>
        /// Side layout: a flexible text column on the left and a 400px image box on the right, with
        /// any characters listed centred above the text instead of overlaid on the image.
        /// </summary>
        private async Task<string> GenerateImageSideHtml(StoryElementView element)
        {
            StringBuilder html = new StringBuilder();

            html.AppendLine("<div class=\"text-and-image\">");
            html.AppendLine("<div class=\"text-column\">");

            // Add threat characters if they exist
            if (element.StoryCharacters.Length > 0)
            {
                html.AppendLine("<div class=\"threat-characters-container\">");
                foreach (VisibleStoryElementView character in element.StoryCharacters)
                {
                    html.AppendLine(await GenerateCharacterHtml(character));
                }
                html.AppendLine("</div>");
            }

            html.AppendLine($"<p class=\"story-text\">{EscapeHtml(element.Text)}</p>");
            html.AppendLine("</div>");

            string imageBase64 = await GetImageAsBase64(element.ImageSrc);
            // Height is computed for the 400px box width; for example, a 1920x1080 image gives
            // 1080 * 400 / 1920 = 225px.
            int calculatedHeight = await CalculateImageHeight(element.ImageSrc, 400);
            html.AppendLine($"<div class=\"image-container side\" style=\"height: {calculatedHeight}px; background-image: url('data:image/png;base64,{imageBase64}');\"></div>");
            html.AppendLine("</div>");

            return html.ToString();
        }

        /// <summary>
        /// Small side layout: the text column gets an inline 600px width and the image box is 200px
        /// wide, with its height scaled to that width; characters are not rendered in this layout.
        /// </summary>
        private async Task<string> GenerateImageSideSmallHtml(StoryElementView element)
        {
            StringBuilder html = new StringBuilder();

            html.AppendLine("<div class=\"text-and-image\">");
            html.AppendLine("<div class=\"text-column\" style=\"width: 600px;\">");
            html.AppendLine($"<p class=\"story-text\">{EscapeHtml(element.Text)}</p>");
            html.AppendLine("</div>");

            string imageBase64 = await GetImageAsBase64(element.ImageSrc);
            int calculatedHeight = await CalculateImageHeight(element.ImageSrc, 200);
            html.AppendLine($"<div class=\"image-container side-small\" style=\"height: {calculatedHeight}px; background-image: url('data:image/png;base64,{imageBase64}');\"></div>");
            html.AppendLine("</div>");
            
            return html.ToString();
        }

        /// <summary>
        /// Text-only layout emits just the escaped paragraph, so newlines in the text become line
        /// breaks.
        /// </summary>
        private string GenerateTextOnlyHtml(StoryElementView element)
        {
            return $"<p class=\"story-text\">{EscapeHtml(element.Text)}</p>";
        }

        /// <summary>
        /// Builds one character card: the tooltip attribute is added only when Tooltip is
        /// non-empty, the portrait block only when PortraitFilePath is non-empty, and the name is
        /// always shown.
        /// </summary>
        private async Task<string> GenerateCharacterHtml(VisibleStoryElementView character)
        {
            StringBuilder html = new StringBuilder();

            // Escaping the tooltip keeps embedded double quotes from closing the attribute early.
            string tooltipAttr = !string.IsNullOrEmpty(character.Tooltip)
                ? $" data-tooltip=\"{EscapeHtml(character.Tooltip)}\""
                : string.Empty;

            html.AppendLine($"<div class=\"character-element\"{tooltipAttr}>");

            if (!string.IsNullOrEmpty(character.PortraitFilePath))
            {
                string portraitBase64 = await GetImageAsBase64(character.PortraitFilePath);
                html.AppendLine($"<div class=\"character-portrait\">");

                // Format for base64 encoded image data
                html.AppendLine($"<img src=\"data:image/png;base64,{portraitBase64}\" alt=\"{EscapeHtml(character.Name)}\" />");
                html.AppendLine("</div>");
            }

            html.AppendLine($"<div class=\"character-name\">{EscapeHtml(character.Name)}</div>");
            html.AppendLine("</div>");

            return html.ToString();
        }

        /// <summary>
        /// Returns the texture at imagePath as base64 PNG. It returns an empty string for an empty
        /// path, for a missing image whose fallback also misses, or when encoding throws. Callers
        /// embed the result straight into a data URL in every case.
        /// </summary>
        private async Task<string> GetImageAsBase64(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
                return string.Empty;

            Texture2D? texture = await ImageCache.GetTextureAsync(imagePath);
            if (texture == null)
            {
                // A path the cache cannot resolve is replaced by the default location image, so a
                // broken reference still exports a picture.
                texture = await ImageCache.GetTextureAsync("resource:UI/default_location");
                if (texture == null)
                    return string.Empty;
            }

            try
            {
                // Convert Texture2D to PNG bytes
                byte[] imageBytes = texture.EncodeToPNG();

                // Convert to base64 string
                string base64 = Convert.ToBase64String(imageBytes);

                return base64;
            }
            catch (Exception ex)
            {
                // Encoding errors are logged and swallowed so one bad image does not abort the
                // whole export.
                Debug.LogError($"Failed to encode image to base64: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Scales the texture's height to targetWidth while keeping its aspect ratio. It uses the
        /// same lookup and fallback as GetImageAsBase64, so the height matches the image that is
        /// embedded, and it returns 200 when no texture is available. The arithmetic is integer and
        /// multiplies before dividing, so only the final result is truncated: 500x333 at width 800
        /// gives 333 * 800 / 500 = 532.8, returned as 532.
        /// </summary>
        private async Task<int> CalculateImageHeight(string imagePath, int targetWidth)
        {
            if (string.IsNullOrEmpty(imagePath))
                return 200; // Default height

            Texture2D? texture = await ImageCache.GetTextureAsync(imagePath);
            if (texture == null)
            {
                texture = await ImageCache.GetTextureAsync("resource:UI/default_location");
                if (texture == null)
                    return 200; // Default height
            }

            // Calculate height while preserving aspect ratio
            int calculatedHeight = texture.height * targetWidth / texture.width;

            // Return the calculated height
            return calculatedHeight;
        }

        /// <summary>
        /// Escapes &amp; first so the ampersands of entities added by later replacements are not
        /// escaped again: "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c". Newlines are turned
        /// into &lt;br&gt; last, after &lt; and &gt; are escaped, so the inserted tags survive as
        /// markup. Null or empty input returns an empty string.
        /// </summary>
        private string EscapeHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return text
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#39;")
                .Replace("\n", "<br>");
        }
    }

}
