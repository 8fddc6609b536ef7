/*
 * Builds Spine skins at runtime for the SkeletonAnimation on this object. GenerateSkin copies
 * every attachment of a named skin into a fresh skin, and Combine makes a skin that holds one
 * chosen attachment for one slot. Start runs them in that order when their flags are set, so with
 * both flags set the Combine skin replaces the generated one.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class SpineMixAndMatch : MonoBehaviour
{
    [SpineSkin] public string skin = "";
    [SpineSlot] public string attachmentName = "";
    [SpineAttachment(slotField: "attachmentName", currentSkinOnly: true)] public string chosenAttachmentName = "";

    public bool generate;
    [Space(10)]
    public bool combine;

    void Start()
    {
        if (generate)
            GenerateSkin();

        if (combine)
            Combine();
    }

    public void Combine()
    {
        var skeletonAnimation = GetComponent<SkeletonAnimation>();
        var skeleton = skeletonAnimation.skeleton;
        // Resolves the slot named in attachmentName to its index, or -1 when no such slot exists.
        int slotIndex = skeleton.FindSlot(attachmentName)?.Data.Index ?? -1;

        var chosenAttachment = skeleton.GetAttachment(slotIndex, chosenAttachmentName);

        var newSkin = new Skin("my new skin");
        newSkin.SetAttachment(slotIndex, attachmentName, chosenAttachment);

        skeleton.SetSkin(newSkin);
        // Resets the slots so they pick up attachments from the newly set skin.
        skeleton.SetSlotsToSetupPose();
        skeletonAnimation.Update(0); // Use this to apply the Skin immediately.
    }

    public void GenerateSkin()
    {
        var skeletonAnimation = GetComponent<SkeletonAnimation>();

        var generatedSkin = new Skin("My Generated Skin");
        var skinToMix = skeletonAnimation.skeletonDataAsset.GetSkeletonData(false).FindSkin(skin);

        AddSkinEntries(skinToMix, generatedSkin);

        var skeleton = skeletonAnimation.skeleton;
        skeleton.SetSkin(generatedSkin);
        skeleton.SetSlotsToSetupPose();
        skeletonAnimation.state.Apply(skeleton); // Use this to apply the Skin immediately.
    }

    void AddSkinEntries(Skin source, Skin destination)
    {
        var attachments = source.Attachments;
        var toSkinAttachments = destination.Attachments;
        foreach (var entry in attachments)
            destination.SetAttachment(entry.SlotIndex, entry.Name, entry.Attachment);
    }
}
