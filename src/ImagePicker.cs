/*
 * Gets a photo from the device camera or gallery through Essential Kit's MediaServices. A dialog
 * offers the two sources, and a source whose permission has not been decided asks for it first. A
 * picked texture is turned into a sprite and handed to ImageEditor, which starts editing it.
 */
using VoxelBusters.CoreLibrary;
using VoxelBusters.EssentialKit;
using UnityEngine;
using UnityEngine.UI;

public class ImagePicker : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private ImageEditor imageEditor;

    public Texture2D image;

    GalleryAccessStatus readAccessStatus;
    CameraAccessStatus cameraAccessStatus;

    public void SelectImage()
    {
        button.enabled = false;
        CreateAndShowDialog();
    }

    private void PickImageFinished(Texture2D _image)
    {
        // A null texture skips editing, but the button is still re-enabled.
        if (_image)
        {
            // The sprite covers the whole texture, pivots at its centre and uses 1 pixel per unit.
            // An 800x600 image gives an 800x600-unit sprite.
            Rect rect = new Rect(0, 0, _image.width, _image.height);
            Sprite newImage = Sprite.Create(_image, rect, Vector2.one * 0.5f, 1f);
            imageEditor.SetImage(newImage);
            imageEditor.StartEditing();
        }
        button.enabled = true;
    }

    public void GetImageFromGallery()
    {
        readAccessStatus = MediaServices.GetGalleryAccessStatus(GalleryAccessMode.Read);

        // When the status is undecided, the callback calls this method again to re-read it. If
        // access is then allowed, the second call opens the picker; if it is denied, neither
        // branch runs.
        if (readAccessStatus == GalleryAccessStatus.NotDetermined)
            MediaServices.RequestGalleryAccess(GalleryAccessMode.Read, true, (MediaServicesRequestGalleryAccessResult result, Error error) =>
            {
                Debug.Log("Request for gallery access finished.");
                Debug.Log("Gallery access status: " + result.AccessStatus.ToString());
                GetImageFromGallery();
            });

        // This check uses the status read at the top, so a first call that was undecided does not
        // open the picker itself.
        if (readAccessStatus == GalleryAccessStatus.Allowed)
            MediaServices.SelectImageFromGallery(true, (TextureData textureData, Error error) =>
            {
                if (error == null)
                {
                    Debug.Log("Select image from gallery finished successfully.");
                    PickImageFinished(textureData.GetTexture());
                }
                else
                {
                    // On error only a log is written, and PickImageFinished is not called.
                    Debug.Log("Select image from gallery failed with error. Error: " + error);
                }
            });
    }

    public void GetImageFromCamera()
    {
        cameraAccessStatus = MediaServices.GetCameraAccessStatus();

        if (cameraAccessStatus == CameraAccessStatus.NotDetermined)
            MediaServices.RequestCameraAccess(true, (MediaServicesRequestCameraAccessResult result, Error error) =>
            {
                Debug.Log("Request for camera access finished.");
                Debug.Log("Camera access status: " + result.AccessStatus.ToString());
                GetImageFromCamera();
            });

        if (cameraAccessStatus == CameraAccessStatus.Allowed)
            MediaServices.CaptureImageFromCamera(true, (TextureData textureData, Error error) =>
            {
                if (error == null)
                {
                    Debug.Log("Capture image using camera finished successfully.");
                    PickImageFinished(textureData.GetTexture());
                }
                else
                {
                    Debug.Log("Capture image using camera failed with error. Error: " + error);
                }
            });
    }

    public void CreateAndShowDialog()
    {
        AlertDialog _dialog = AlertDialog.CreateInstance();
        _dialog.Title = "Camera/Gallerie";
        _dialog.Message = "Voulez-vous prendre une photo ou parcourir votre gallerie ?";
        _dialog.AddButton("Caméra", delegate ()
        {
            GetImageFromCamera();
        });
        // The gallery is on the dialog's cancel button.
        _dialog.AddCancelButton("Gallerie", delegate ()
        {
            GetImageFromGallery();
        });

        _dialog.Show();
        button.enabled = true;
    }
}
