/*
 * Script step that turns an effect name into a screen-effect request on the TalkSystem. The name
 * is stored at construction. Execute parses it into AnimType and sets the one matching TalkSystem
 * flag to true. Whatever reads those flags does the actual shaking, flashing or fading.
 */
using Alleren.Lib;
using UnityEngine;

namespace Alleren.Adventure
{
    public class EffectData : ScriptData
    {
        // effect_name
        public string effect_name;

        /// <summary>
        /// エフェクトデータのデータセット
        /// </summary>
        /// <param name="effect_name"></param>
        public EffectData(string effect_name)
        {
            this.effect_name = effect_name;
        }

        /// <summary>
        /// エフェクトデータのデータセット
        /// </summary>
        /// <param name="talkSys"></param>
        public void Execute(TalkSystem talkSys)
        {

            // ---------------------
            AnimType _eff_type = (AnimType)System.Enum.Parse(typeof(AnimType), effect_name);

            // Enum.Parse above matches the exact, case-sensitive member name and throws for any
            // other text, so script effect strings must be spelled as in AnimType. Each case only
            // sets a flag to true; no flag is cleared here.
            switch (_eff_type)
            {
                case AnimType.camera_l_shake:
                    talkSys.SHAKE_SCREEN_L = true;
                    break;
                case AnimType.camera_m_shake:
                    talkSys.SHAKE_SCREEN_M = true;
                    break;
                case AnimType.camera_h_shake:
                    talkSys.SHAKE_SCREEN_H = true;
                    break;
                case AnimType.camera_white_flash_in:
                    talkSys.FLASH_SCREEN_WHITE_IN = true;
                    break;
                case AnimType.camera_white_flash_out:
                    talkSys.FLASH_SCREEN_WHITE_OUT = true;
                    break;
                case AnimType.camera_dark_flash_in:
                    talkSys.FLASH_SCREEN_DARK_IN = true;
                    break;
                case AnimType.camera_dark_flash_out:
                    talkSys.FLASH_SCREEN_DARK_OUT = true;
                    break;
                case AnimType.camera_fade:
                    talkSys.FADE = true;
                    break;
                default:
                    break;
            }
            //----------------------
        }

        /// <summary>
        /// Member names double as the effect strings accepted from script data.
        /// </summary>
        public enum AnimType
        {
            camera_l_shake,
            camera_m_shake,
            camera_h_shake,
            camera_white_flash_in,
            camera_white_flash_out,
            camera_dark_flash_in,
            camera_dark_flash_out,
            camera_fade
        }

    }
}
