using UnityEngine;
using UnityEngine.UI;

internal static class CanvasExtensions
{
    /// <summary>
    /// Resizes a RawImage to fit its parent
    /// </summary>
    /// <param name="image"> The image you want to resize</param>
    /// <param name="padding"> The padding you want to apply</param>
    /// <returns> The new sizeDelta of the image</returns>
    public static Vector2 SizeToParent(this RawImage image, float padding = 0) {
		var parent = image.transform.parent.GetComponent<RectTransform>();
		var imageTransform = image.GetComponent<RectTransform>();

		if (!parent) { return imageTransform.sizeDelta; }	//if we don't have a parent, just return our current size;
		// Padding is a fraction of the bounds: 0.1 leaves the image 90% of the parent's size.
		padding = 1 - padding;

		float w = 0, h = 0;
		// Needs a texture with non-zero height.
		float ratio = (float)image.texture.width / (float)image.texture.height;

		var bounds = new Rect(0, 0, parent.rect.width, parent.rect.height);
		// At 90 or 270 degrees of rotation the image lies sideways, so the parent's width and
		// height swap.
		if (Mathf.RoundToInt(imageTransform.eulerAngles.z) % 180 == 90) {
			bounds.size = new Vector2(bounds.height, bounds.width);
		}

		//Size by height first
		h = bounds.height * padding;
		w = h * ratio;

		// Example: parent 400x300, texture ratio 2. Height-first gives 600x300, which is too wide,
		// so the result is 400x200.
		if (w > bounds.width * padding)
        { //If it doesn't fit, fallback to width;
			w = bounds.width * padding;
			h = w / ratio;
		}

		imageTransform.sizeDelta = new Vector2(w, h);
		return imageTransform.sizeDelta;
	}
}
