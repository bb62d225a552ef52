/*
 * Hit-tests the mouse against a UI Toolkit document: both methods convert the mouse position to
 * panel coordinates, flip the y axis and ask the panel which element lies under that point. A null
 * document or root yields false or null.
 */
using UnityEngine.UIElements;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
  public class UIMouseService
  {
    private readonly IScalingService ScalingService;

    public UIMouseService(IScalingService scalingService)
    {
      ScalingService = scalingService;
    }

    /// <summary>
    /// Determines if the mouse is over any part of the current UI document.
    /// </summary>
    public bool IsPointerOverUI(UIDocument uiDocument)
    {
      if (uiDocument == null || uiDocument.rootVisualElement == null)
        return false;

      Vector2 mousePosition = RuntimePanelUtils.ScreenToPanel(uiDocument.rootVisualElement.panel, Input.mousePosition);

      // Input.mousePosition counts y up from the bottom while panel picking counts y down from the
      // top, so y is mirrored against the screen height as converted by the scaling service.
      float scaledScreenHeight = ScalingService.InverseScale(Screen.height);
      mousePosition.y = scaledScreenHeight - mousePosition.y;

      VisualElement? pickedElement = uiDocument.rootVisualElement.panel.Pick(mousePosition);

      return pickedElement != null;
    }

    public VisualElement? GetPickedElement(UIDocument uiDocument)
    {
      if (uiDocument == null || uiDocument.rootVisualElement == null)
        return null;

      Vector2 mousePosition = RuntimePanelUtils.ScreenToPanel(uiDocument.rootVisualElement.panel, Input.mousePosition);
      float scaledScreenHeight = ScalingService.InverseScale(Screen.height);
      mousePosition.y = scaledScreenHeight - mousePosition.y;

      return uiDocument.rootVisualElement.panel.Pick(mousePosition);
    }
  }
}
