/*
 * Steps through a list of sprites on the attached Image each time Space is pressed, wrapping back
 * to the first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SlideShowController : MonoBehaviour
{
    public List<Sprite> Sprites;
    private int _selectedIndex = 0;
    private Image _image;

    void Start()
    {
        _image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            _selectedIndex++;
            // Wraps the index, so the first press shows index 1; an empty list makes this modulo
            // throw.
            _selectedIndex %= Sprites.Count;
            _image.sprite = Sprites[_selectedIndex];
        }

    }
}
