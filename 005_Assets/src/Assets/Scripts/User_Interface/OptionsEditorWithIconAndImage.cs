/*
 * Assigns one sprite to each dropdown option, pairing them by position.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{

    public class OptionsEditorWithIconAndImage : OptionsEditorWithIcon
    {
        public void InitSprites(Sprite[] sprites)
        {
            // Sprites are matched to options by index, so the array needs at least as many entries
            // as there are options.
            for (var index = 0; index < m_input.options.Count; index++)
            {
                this.m_input.options[index].image = sprites[index];
            }
        }
    }

}
