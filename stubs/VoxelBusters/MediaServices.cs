// Stand-in for VoxelBusters Essential Kit media services (device gallery and camera): a plain stand-in.
// Access is NotDetermined until requested, then Allowed (the user always grants it). Picking from the gallery or
// taking a photo hands back the image file named by the setting GAME_PICKED_IMAGE (a PNG or JPG path); when it is
// unset or the file is missing the call back carries an Error. Call backs come on the game loop in the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VoxelBusters.CoreLibrary;

namespace VoxelBusters.EssentialKit
{
    public enum GalleryAccessMode { Read, ReadWrite }

    public enum GalleryAccessStatus { NotDetermined, Allowed }

    public enum CameraAccessStatus { NotDetermined, Allowed }

    public class MediaServicesRequestGalleryAccessResult
    {
        internal MediaServicesRequestGalleryAccessResult(GalleryAccessStatus status) { AccessStatus = status; }

        public GalleryAccessStatus AccessStatus { get; }
    }

    public class MediaServicesRequestCameraAccessResult
    {
        internal MediaServicesRequestCameraAccessResult(CameraAccessStatus status) { AccessStatus = status; }

        public CameraAccessStatus AccessStatus { get; }
    }

    public static class MediaServices
    {
        private static readonly HashSet<GalleryAccessMode> galleryGranted = new HashSet<GalleryAccessMode>();
        private static bool cameraGranted;

        internal static void ResetForTests()
        {
            galleryGranted.Clear();
            cameraGranted = false;
        }

        public static GalleryAccessStatus GetGalleryAccessStatus(GalleryAccessMode mode) =>
            galleryGranted.Contains(mode) ? GalleryAccessStatus.Allowed : GalleryAccessStatus.NotDetermined;

        public static CameraAccessStatus GetCameraAccessStatus() =>
            cameraGranted ? CameraAccessStatus.Allowed : CameraAccessStatus.NotDetermined;

        /// <summary>The user grants the access asked for (read and write access includes read access).</summary>
        public static void RequestGalleryAccess(GalleryAccessMode mode, bool userPermission = true, EventCallback<MediaServicesRequestGalleryAccessResult> callback = null)
        {
            galleryGranted.Add(mode);
            if (mode == GalleryAccessMode.ReadWrite) galleryGranted.Add(GalleryAccessMode.Read);
            EngineHost.Post(() => callback?.Invoke(new MediaServicesRequestGalleryAccessResult(GalleryAccessStatus.Allowed), null));
        }

        public static void RequestCameraAccess(bool userPermission = true, EventCallback<MediaServicesRequestCameraAccessResult> callback = null)
        {
            cameraGranted = true;
            EngineHost.Post(() => callback?.Invoke(new MediaServicesRequestCameraAccessResult(CameraAccessStatus.Allowed), null));
        }

        /// <summary>Needs gallery read access granted before.</summary>
        public static void SelectImageFromGallery(bool canEdit, EventCallback<TextureData> callback)
        {
            bool allowed = GetGalleryAccessStatus(GalleryAccessMode.Read) == GalleryAccessStatus.Allowed;
            Deliver(allowed ? null : "Gallery access is not allowed.", callback);
        }

        /// <summary>Needs camera access granted before.</summary>
        public static void CaptureImageFromCamera(bool canEdit, EventCallback<TextureData> callback)
        {
            Deliver(cameraGranted ? null : "Camera access is not allowed.", callback);
        }

        /// <summary>Asks for camera access (granted) and takes the photo.</summary>
        public static void CaptureImageFromCameraWithUserPermision(bool allowEditing, EventCallback<TextureData> callback)
        {
            cameraGranted = true;
            Deliver(null, callback);
        }

        private static void Deliver(string refusal, EventCallback<TextureData> callback)
        {
            string path = Environment.GetEnvironmentVariable("GAME_PICKED_IMAGE");
            string problem = refusal
                ?? (string.IsNullOrEmpty(path) ? "No image was picked (GAME_PICKED_IMAGE is not set)."
                : !File.Exists(path) ? "The picked image '" + path + "' does not exist." : null);
            TextureData data = problem == null ? new TextureData(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)) : null;
            EngineHost.Post(() => callback?.Invoke(data, problem == null ? null : new Error(problem)));
        }
    }
}
