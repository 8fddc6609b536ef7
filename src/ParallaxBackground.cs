/*
 * Moves a background layer by a fraction of the camera's motion every frame. On each axis where it
 * is enabled, the layer is moved back near the camera once it falls a full sprite texture width or
 * height behind, so the layer tiles endlessly.
 */
using UnityEngine;

public class ParallaxBackground : MonoBehaviour
{
    [SerializeField] Transform cameraTransform;
    [SerializeField] Vector2 parallaxEffectMultiplier;
    [SerializeField] bool infiniteHorizontal;
    [SerializeField] bool infiniteVertical;

    Vector3 lastCameraPosition;
    float textureUnitSizeX;
    float textureUnitSizeY;

    private void Start()
    {
        lastCameraPosition = cameraTransform.position;

        if (infiniteHorizontal || infiniteVertical)
        {
            Sprite sprite = GetComponent<SpriteRenderer>().sprite;
            Texture2D texture = sprite.texture;
            // Size of one texture in world units: a 1024-pixel-wide texture at 100 pixels per unit
            // spans 10.24 units.
            textureUnitSizeX = texture.width / sprite.pixelsPerUnit;
            textureUnitSizeY = texture.height / sprite.pixelsPerUnit;
        }
    }

    private void LateUpdate()
    {
        Vector3 deltaMovement = cameraTransform.position - lastCameraPosition;
        // With a multiplier of 0.5, a camera step of 2 units moves the layer 1 unit.
        transform.position += new Vector3(deltaMovement.x * parallaxEffectMultiplier.x, deltaMovement.y * parallaxEffectMultiplier.y);
        lastCameraPosition = cameraTransform.position;

        if (infiniteHorizontal && Mathf.Abs(cameraTransform.position.x - transform.position.x) >= textureUnitSizeX)
        {
            // Keeps the remainder of the distance. With the camera at x 25, the layer at x 10 and
            // a size of 10.24, the remainder is 15 % 10.24 = 4.76, and the layer moves to x 29.76.
            float offsetPositionX = (cameraTransform.position.x - transform.position.x) % textureUnitSizeX;
            transform.position = new Vector3(cameraTransform.position.x + offsetPositionX, transform.position.y);
        }

        if (infiniteVertical && Mathf.Abs(cameraTransform.position.y - transform.position.y) >= textureUnitSizeY)
        {
            float offsetPositionY = (cameraTransform.position.y - transform.position.y) % textureUnitSizeY;
            transform.position = new Vector3(transform.position.x, cameraTransform.position.y + offsetPositionY);
        }
    }
}
