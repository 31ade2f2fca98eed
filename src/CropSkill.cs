/*
 * Registers the crop skill with KySkills and keeps its type in Type, falling back to
 * SkillType.None when registration throws. Items check for None and keep the Club's skill, and
 * SetIcon takes the first usable sprite handed to it.
 */
using System;
using KydlCore.Common;
using UnityEngine;

namespace RidingCrop
{
    // ====================================================================================
    // The Riding Crop skill - "RidingCrop".
    //
    // When the skill cannot be registered the crops stay on the Clubs skill.
    // ====================================================================================

    /// <summary>
    /// The Riding Crop skill, registered through KySkills, with the icon from the asset
    /// bundle set once it is available.
    /// </summary>
    internal static class CropSkill
    {
        /// <summary>
        /// Identifier and name passed to KySkills.Add along with the skill's description.
        /// </summary>
        private const string SkillIdentifier = "com.velvemex.ridingcrop.ridingcrop";
        private const string SkillName = "RidingCrop";

        // The icon is set once; later calls are no-ops.
        private static bool _iconSet;

        /// <summary>
        /// None until Register succeeds, and after it fails.
        /// </summary>
        internal static Skills.SkillType Type { get; private set; }

        /// <summary>
        /// Sets the skill's icon. No-op until the skill exists and the icon loaded, and
        /// after the icon was set once.
        /// </summary>
        internal static bool SetIcon(Sprite icon)
        {
            // The checks short-circuit in order, so KySkills.SetIcon is only called when no icon
            // is set yet, a sprite is given and the skill is registered; a false return from it
            // leaves the flag clear for the next call.
            bool set = !_iconSet && icon != null && Type != Skills.SkillType.None
                       && KySkills.SetIcon(Type, icon);
            if (set) _iconSet = true;
            ModLog.Verbose("CropSkill.SetIcon: icon=" + (icon != null) + ", already set=" + _iconSet + ", skill type " + (int)Type + " -> " + set);
            return set;
        }

        internal static void Register()
        {
            try
            {
                // Any exception from KySkills.Add is caught, so a failed registration never stops
                // the feature from starting.
                Type = KySkills.Add(SkillIdentifier, SkillName,
                    "Skill with the riding crop. The higher it is, the harder the " +
                    "crop hits.");
                ModLog.Verbose("CropSkill: skill '" + SkillName + "' registered (id " + (int)Type + ")");
            }
            catch (Exception ex)
            {
                ModLog.Error("CropSkill: could not register the '" + SkillName + "' skill; the crops will " +
                          "use the Clubs skill. " + ex.Message);
                Type = Skills.SkillType.None;
            }
        }
    }
}
