/*
 * Centers a logo on a transparent square texture whose side is the logo's longer side, then
 * assigns it and a tint to the logo renderer's material. The two debug methods pick a random index
 * and run the same path.
 */
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class LogoAdder : MonoBehaviour
    {
        public Renderer logoRenderer;
        public Texture2D[] debug_Logos;
        public Color[] debug_Colors;

        public void Debug_Tex()
        {
            // Random.Range with ints excludes the upper bound, so rand is 0 to 3 and the arrays
            // need at least four entries.
            int rand = Random.Range(0, 4);
            AddLogo(debug_Logos[rand]);
        }

        public void Debug_Color()
        {
            int rand = Random.Range(0, 4);
            AddLogo(debug_Logos[rand], debug_Colors[rand]);
        }

        public void AddLogo(Texture2D logo, Color? customColor = null)
        {
            if (logoRenderer == null)
            {
                // Falls back to a child named "Logo" when no renderer was assigned.
                logoRenderer = transform.Find("Logo").GetComponent<Renderer>();
            }
            logoRenderer.gameObject.SetActive(true);
            Texture2D oldLogo = Instantiate(logo);
            int size = (oldLogo.height > oldLogo.width) ? oldLogo.height : oldLogo.width;
            Texture2D newLogo = new Texture2D(size, size);
            // Example: a 200x100 logo gives size 200, startX 0 and startY 50, so its rows land on
            // rows 50 to 149.
            int startX = (int)(newLogo.width / 2f) - (int)(oldLogo.width / 2f);
            int startY = (int)(newLogo.height / 2f) - (int)(oldLogo.height / 2f);
            Color32 blank = new Color(0, 0, 0, 0);
            // Clears every pixel first so the margins around a non-square logo stay transparent.
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    newLogo.SetPixel(x, y, blank);
                }
            }
            for (int x = 0; x < oldLogo.width; x++)
            {
                for (int y = 0; y < oldLogo.height; y++)
                {
                    newLogo.SetPixel(x + startX, y + startY, oldLogo.GetPixel(x, y));
                }
            }
            // SetPixel changes only reach the GPU after Apply.
            newLogo.Apply();
            logoRenderer.material.SetTexture("_MainTex", newLogo);
            // A null customColor gives a white tint.
            logoRenderer.material.SetColor("_Color", !customColor.HasValue ? Color.white : customColor.Value);
        }
    }
}
