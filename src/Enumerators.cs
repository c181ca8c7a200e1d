/*
 * Named choices for button actions, skin kinds and easing curves.
 */
using UnityEngine;

public enum ButtonType
{
    Next,
    Previous,
    Repeat,
    ChangeSkin
}

public enum SkinType
{
    Tex2D,
    Model
}

public enum Easing
{
    Linear
}
