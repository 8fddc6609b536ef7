/*
 * Lets the player customise a character's look and gender, shown by several character controllers.
 * The selected choice of each type forms a material name, and that material is loaded from
 * Resources and applied to every controller. The gender toggles switch each controller's type.
 * Selections and locks are read from and written to the player's save. Saving either updates the
 * child directly or first captures the character head render texture as the profile picture.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;


public class CharacterPersonalization : PersonalizationBase
{
    [SerializeField] CharacterController[] characterControllers;
    [SerializeField] Material material;

    [SerializeField, Space(10)]
    List<Toggle> genders;

    [SerializeField]
    RenderTexture character_head;
    [SerializeField]
    ProfilePictureDisplay display;

    protected override void Start()
    {
        base.Start();
        // Each listener fires whether its toggle turns on or off and passes its own fixed index,
        // so gender 0 or 1 is applied either way.
        genders[0].onValueChanged.AddListener((a) =>
        {
            ChangeArrow(genders[0].gameObject, genders[0].isOn);
            ChangeSexe(0);
        });
        genders[1].onValueChanged.AddListener((a) =>
        {
            ChangeArrow(genders[1].gameObject, genders[1].isOn);
            ChangeSexe(1);
        });
    }

    public override void Quit()
    {
        base.Quit();
        // Leaving reloads the saved locks and rebuilds the character from the current selections.
        LoadLocked();
        RebuildCharacter();
    }

    public override void LoadData()
    {
        var charaSave = Session.player.infoPlayer.character;

        charaSave.ReadDataFromSave(this, types);
        RebuildCharacter();

        // Turning on the saved gender's toggle also runs its listener, which calls ChangeSexe
        // again.
        genders[charaSave.sexe].isOn = true;

        // Snapshot made through each type's Clone, taken after the save has been applied and the
        // character rebuilt.
        lastSave = types.Select(x => x.Clone()).ToList();
    }

    /// <summary>
    /// Applies the gender to every controller and stores it directly in the session's character
    /// save before the display refreshes.
    /// </summary>
    private void ChangeSexe(int sexe)
    {
        for (int i = 0; i < characterControllers.Length; i++)
        {
            characterControllers[i].SetType(sexe);
        }
        Session.player.infoPlayer.character.sexe = sexe;
        DisplayType();
    }

    public void RebuildCharacter()
    {
        if (Session.player != null)
        {
            ChangeSexe(Session.player.infoPlayer.character.sexe);
        }

        // The material name joins the first selected key of each type with underscores, in type
        // order. Keys a, b and c give a_b_c, which is loaded from spine/character/a_b_c.
        string fileName = "";

        for (int i = 0; i < types.Count; i++)
        {
            fileName += types[i].getSelectedChoices()[0].key;
            if (i < types.Count - 1)
                fileName += "_";
        }
        Debug.Log("target: " + fileName);

        Material mat = Resources.Load<Material>("spine/character/" + fileName);

        foreach (var item in characterControllers)
        {
            item.ChangeMaterial(mat);
        }
        // Frees assets that are no longer referenced, such as the previous material once every
        // controller holds the new one.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Picks one random key per type and applies the keys to the shared types through
    /// ReadDataFromSave, so the returned save also becomes the current selection.
    /// </summary>
    public CharacterPersonalizationSave GenerateRandom(int sexe)
    {
        CharacterPersonalizationSave save = new();
        List<SelectedElement> registredList = new();

        foreach (var type in types)
        {
            registredList.Add(new()
            {
                name = type.name,
                key = type.GetRandomeChoice()
            });
        }

        save.selectedElements = registredList.ToArray();
        save.sexe = sexe;

        save.ReadDataFromSave(this, types);
        return save;

    }

    public override void LoadLocked()
    {
        // An empty lock list means none has been saved yet, so the child starts from the default
        // locks.
        if (Session.player.infoPlayer.characterLock.locked.Length != 0)
        {
            Session.player.infoPlayer.characterLock.ReadSavedData(types);
        }
        else
        {
            Session.player.infoPlayer.characterLock = new PersonalizationBase.LockedStruct(defaultTypes, "character");
            Session.player.infoPlayer.characterLock.ReadSavedData(types);
        }
    }

    public override void SaveData()
    {
        Session.player.infoPlayer.character.WriteDataToSave(types, genders);
        if (Session.player.Default_PI)
        {
            StartCoroutine(SaveCharacterPI());
        }
        else
        {
            StartCoroutine(Session.player.UpdateChild());
        }

    }

    public override void SaveLocked()
    {
        Session.player.infoPlayer.characterLock.WriteDataToSave(types);
        StartCoroutine(Session.player.UpdateChild());
    }

    public override void Apply(Type type, Type.Choice choice)
    {
        // Only a selected choice has an effect: it becomes the single selected choice of its type,
        // the matching entry takes its lock state, and the character is rebuilt.
        if (choice.selected)
        {
            foreach (var c in type.Choices)
            {
                c.selected = c.key.Equals(choice.key);
                if (c.selected)
                    c.Locked = choice.Locked;
            }

            RebuildCharacter();
        }
    }

    IEnumerator SaveCharacterPI()
    {
        // Waiting for the end of the frame lets the head render texture hold the finished frame
        // before it is read.
        yield return new WaitForEndOfFrame();

        Texture2D profile_pictureTexture = new(character_head.width, character_head.height, character_head.graphicsFormat, TextureCreationFlags.None);

        // ReadPixels copies from the active render texture, so the head texture is made active for
        // the read and the active target is reset to null afterwards.
        RenderTexture.active = character_head;                              
        profile_pictureTexture.ReadPixels(new Rect(0, 0, character_head.width, character_head.height), 0, 0);
        profile_pictureTexture.Apply();
        RenderTexture.active = null;

        string pictureBase64 = ImageUtility.Texture2DToBytesString(profile_pictureTexture);
        // The temporary texture is destroyed once encoded, because only the string is kept.
        Destroy(profile_pictureTexture);
        Session.player.infoPlayer.profile_picture = pictureBase64;
        display.SetProfilePicture(pictureBase64);
        // The update runs after the picture has been stored, so it carries the new picture.
        yield return StartCoroutine(Session.player.UpdateChild());
    }

    [System.Serializable]
    public class CharacterPersonalizationSave
    {
        public int sexe;
        public SelectedElement[] selectedElements;

        public void WriteDataToSave(List<Type> types, List<Toggle> genders)
        {
            // One element per type, in type order, each holding that type's first selected key.
            selectedElements = new SelectedElement[types.Count];
            for (int i = 0; i < types.Count; i++)
            {
                selectedElements[i] = new SelectedElement() { name = types[i].name, key = types[i].getSelectedChoices()[0].key };
            }
            // The gender is the index of the first toggle that is on; if none is on, sexe keeps
            // its old value.
            for (int i = 0; i < genders.Count; i++)
            {
                Debug.Log("Gender " + i + ": " + genders[i].isOn);
                if (genders[i].isOn)
                {
                    sexe = i;
                    break;
                }
            }
        }

        public void ReadDataFromSave(CharacterPersonalization CP, List<Type> types)
        {
            // Elements are matched to types by name. Elements with no matching type are ignored,
            // and types without an element keep their selection. A key that matches no choice
            // leaves that type with nothing selected.
            foreach (var selectedElement in selectedElements)
            {
                foreach (var type in types)
                {
                    if (selectedElement.name.Equals(type.name))
                    {
                        foreach (var choice in type.Choices)
                        {
                            choice.selected = choice.key.Equals(selectedElement.key);
                        }
                    }
                }
            }
            
        }
    }
}
