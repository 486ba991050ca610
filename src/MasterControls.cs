/*
 * Declares a MonoBehaviour with an empty explicit constructor and no state.
 */
using CalculatorGame.Core;
using PrimeTween;
using UnityEngine;

public class MasterControls : MonoBehaviour
{
    public MasterControls ()
    {

    }
}
