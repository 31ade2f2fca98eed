using System;
using Jotunn.Configs;
using Jotunn.Managers;
using KydlCore.Common;

namespace RidingCrop.Legacy
{
    /// <summary>
    /// Registers the riding crops' own weapon skill, so riding crops stop growing the Clubs skill.
    /// The record must exist before the game builds its skill list: this runs from
    /// <c>CropsFeature.Start</c> at startup.
    /// </summary>
    internal static class CropSkill
    {
        /// <summary>Identifier the skill is registered under.</summary>
        private const string SkillIdentifier = "com.velvemex.ridingcrop.ridingcrop";

        private const string SkillName = "RidingCrop"; // No space
        /// <summary>The custom skill type, or 0 when registration failed; the crops then fall back
        /// to the Clubs skill.</summary>
        internal static Skills.SkillType Type { get; private set; }
        internal static SkillConfig Config { get; private set; }

        internal static void Register()
        {
            try
            {
                Config = new SkillConfig
                    {
                        Identifier = SkillIdentifier,
                        Name = SkillName,
                        Description = "Skill with the riding crop. The higher it is, the harder the crop hits.",
                        IncreaseStep = 1f
                    };
                Type = SkillManager.Instance.AddSkill(Config);
                ModLog.Verbose("CropSkill: skill '" + SkillName + "' registered (id " + (int)Type + ")");
            }
            catch (Exception exc)
            {
                // Nothing else at risk: the crops fall back to the Clubs skill.
                ModLog.Error("CropSkill: could not register the '" + SkillName + "' skill; the crops will use the Clubs skill. " + exc.Message);
                Config = null;
                Type = 0;
            }
        }
    }
}
