/*
 * Shows a single concept image: Update sets the given texture as the background of the
 * concept-image element.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

class ConceptPreparationControl : UIControl
{
    private readonly VisualElement ConceptImage;
    
    public ConceptPreparationControl() : base("ConceptPreparation", "concept-preparation-control")
    {
        ConceptImage = Root.Q<VisualElement>("concept-image");
    }
    
    public void Update(Texture2D conceptImage)
    {
        ConceptImage.style.backgroundImage = new(conceptImage);
    }
}
