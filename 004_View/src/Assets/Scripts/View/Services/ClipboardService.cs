/*
 * Copies a UI Toolkit element to the Windows clipboard as an image. The element is rendered to a
 * texture, encoded as PNG and written to a timestamped temp file. A PowerShell script, written to
 * the same temp folder, loads that file and puts it on the clipboard both as a bitmap and under a
 * 'PNG' format. The method returns once powershell.exe has been started, not when the clipboard
 * has been set.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using Telmetra.Thronedream.Utility;

namespace Telmetra.Thronedream.View.Services
{
    internal class ClipboardService : MonoBehaviour, IClipboardService
    {
        private readonly Telmetra.Thronedream.Utility.Logger Logger = Telmetra.Thronedream.Utility.Logger<ClipboardService>.Instance;

        private IVisualElementToTextureRenderer VisualElementToTextureRenderer;

        public void Initialize(IVisualElementToTextureRenderer visualElementToTextureRenderer)
        {
            VisualElementToTextureRenderer = visualElementToTextureRenderer;
        }

        public async Task CopyVisualElementToClipboardAsync(VisualElement element, Vector2Int size)
        {
            try
            {
                // Convert to texture using the dedicated service
                Texture2D texture = await VisualElementToTextureRenderer.ToTextureAsync(element, size);

                // The inner finally destroys the rendered texture whether encoding, file writing
                // or starting the process succeeds or fails.
                try
                {
                    // Convert texture to PNG bytes
                    byte[] pngData = texture.EncodeToPNG();

                    // Save to temporary file
                    string tempImagePath = Path.Combine(
                        Path.GetTempPath(),
                        $"card_{DateTime.Now:yyyyMMdd_HHmmss}.png"
                    );
                    // File names carry the time to the second, so two copies within the same
                    // second write to the same file names.
                    await File.WriteAllBytesAsync(tempImagePath, pngData);

                    // Create PowerShell script
                    string scriptPath = Path.Combine(
                        Path.GetTempPath(),
                        $"copy_to_clipboard_{DateTime.Now:yyyyMMdd_HHmmss}.ps1"
                    );

                    // The image path sits inside a single-quoted PowerShell literal, so any single
                    // quote in it is doubled to keep the literal intact.
                    string script =
                    "Add-Type -AssemblyName System.Windows.Forms\r\n" +
                    "Add-Type -AssemblyName System.Drawing\r\n" +
                    "$png = [System.IO.File]::ReadAllBytes('" + tempImagePath.Replace("\\", "\\\\").Replace("'", "''") + "')\r\n" +
                    "$ms = New-Object System.IO.MemoryStream(,$png)\r\n" +
                    "$img = [System.Drawing.Image]::FromStream($ms)\r\n" +
                    "$dataObject = New-Object System.Windows.Forms.DataObject\r\n" +
                    "$dataObject.SetImage($img)\r\n" +
                    "$dataObject.SetData('PNG', $false, $ms)\r\n" +
                    "[System.Windows.Forms.Clipboard]::SetDataObject($dataObject, $true)\r\n" +
                    "$ms.Close()";

                    await File.WriteAllTextAsync(scriptPath, script);

                    // Execute PowerShell script
                    var psInfo = new ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = $"-ExecutionPolicy Bypass -File \"{scriptPath}\"",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    // powershell.exe runs without a window, with the execution policy bypassed for
                    // this one script. The process is not waited on, so the clipboard may be set
                    // only after this method has returned.
                    Process.Start(psInfo);
                }
                finally
                {
                    Destroy(texture);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to copy visual element to clipboard", ex);
                // Errors are logged and rethrown, so the caller can report the failure.
                throw;
            }
        }
    }
}
