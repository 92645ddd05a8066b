using System.Collections.Generic;
using Mibeza;
using Mibeza.Avatars;
using UnityEngine;
using static Mibeza.Reveal;

/// <summary>
/// Script target that switches an avatar between young and old material sets, respecting the
/// current material type.
/// </summary>
public class ChangeAvatarAge : ScriptTarget
{
    [System.Serializable]
    public class AgeInfo
    {
        public enum Age { Young, Old }

        public Age age;
        public List<AgingMaterials> agingMaterials;
    }

    [System.Serializable]
    public class AgingMaterials
    {
        public Renderer renderer;
        public Material[] URPMaterials;
        public Material[] BDSPMaterials;
    }

    public List<AgeInfo> ageTypes = new List<AgeInfo>();
    public string path;

    public AgeInfo.Age defaultAge;
    AgeInfo.Age currentAge;
    bool ageSet;

    void OnEnable()
    {
        if (!ageSet)
        {
            currentAge = defaultAge;
            ageSet = true;
        }
        Mibeza.Reveal.OnMaterialTypeChanged += MaterialChange;
    }

    void OnDisable()
    {
        Mibeza.Reveal.OnMaterialTypeChanged -= MaterialChange;
    }

    /// <summary>
    /// Only entries for the current age are applied. If several entries share that age, all of them
    /// are applied.
    /// </summary>
    private void MaterialChange(MaterialType materialType)
    {
        foreach (var ageType in ageTypes)
        {
            if (ageType.age == currentAge)
            {
                foreach (var agingMaterial in ageType.agingMaterials)
                {
                    //this applies to a mesh, some meshes are separated by part so applies changes to each mesh part
                    if (materialType == MaterialType.BDSP)
                        agingMaterial.renderer.sharedMaterials = agingMaterial.BDSPMaterials;
                    else
                        agingMaterial.renderer.sharedMaterials = agingMaterial.URPMaterials;
                }
            }
        }
    }

    public override void SetCommand(string command)
    {
        // Parsing ignores case, so "Old" and "old" both work. An unknown name throws
        // ArgumentException from Enum.Parse.
        currentAge = (ChangeAvatarAge.AgeInfo.Age)System.Enum.Parse(typeof(ChangeAvatarAge.AgeInfo.Age), command, true);
        ageSet = true;
        // A Reveal component on the same GameObject is required, and its type decides the material
        // set.
        MaterialChange(GetComponent<Reveal>().currentMaterialType);
    }

    public override string GetName()
    {
        //if the target is embodied by the user, make all of that users instructions take this component into context	
        if (GetComponent<Mibeza.Avatars.Avatar>().embodiedByUser)
        {
            return "User/" + path;
        }
        else
            return path;
    }

    /// <summary>
    /// DEPRECATED - left for backwards compatibility
    /// </summary>
    public void MakeOld()
    {
        SetCommand("old");
    }

    /// <summary>
    /// DEPRECATED - left for backwards compatibility
    /// </summary>
    public void MakeYoung()
    {
        SetCommand("young");
    }
}
