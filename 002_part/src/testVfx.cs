/*
 * Test driver for a VFX graph with ten bool flags, one idle and one shoot flag for each of five
 * elements. Each SetTo method clears all ten flags, raises one and calls Play, so after a SetTo
 * call exactly one flag is true. The public methods can be wired to UI buttons. Number keys 1 to 9
 * and then 0 select the ten methods in order. Because of the else-if chain, only the first
 * matching key pressed in a frame is handled.
 */
using UnityEngine;

public class testVfx : MonoBehaviour
{
    public UnityEngine.VFX.VisualEffect visualEffect;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Falls back to a VisualEffect on the same object when none is assigned in the inspector.
        if (visualEffect == null)
        {
            visualEffect = GetComponent<UnityEngine.VFX.VisualEffect>();
        }
    }
    /// <summary>
    /// Does nothing when visualEffect is null. The SetTo methods call visualEffect directly
    /// afterwards, so they require it to be assigned.
    /// </summary>
    public void ResetEffect() // métodos públicos aparem para usar em botões da ui
    {
        if (visualEffect != null)
        {
            visualEffect.SetBool("idleNeutral", false);
            visualEffect.SetBool("shootNeutral", false);
            visualEffect.SetBool("idleBolt", false);
            visualEffect.SetBool("shootBolt", false);
            visualEffect.SetBool("idleEvil", false);
            visualEffect.SetBool("shootEvil", false);
            visualEffect.SetBool("idleIce", false);
            visualEffect.SetBool("shootIce", false);
            visualEffect.SetBool("idleFire", false);
            visualEffect.SetBool("shootFire", false);
        }
    }

    public void SetToNeutralIdle()
    {
        ResetEffect();
        // Example: after SetToBoltShoot, this leaves only idleNeutral true, because ResetEffect
        // cleared shootBolt first.
        visualEffect.SetBool("idleNeutral", true);
        // Play is called after the flag is set, so the effect starts with the new flag already in
        // place.
        visualEffect.Play();
    }

    public void SetToNeutralShoot()
    {
        ResetEffect();
        visualEffect.SetBool("shootNeutral", true);
        visualEffect.Play();
    }

    public void SetToBoltIdle()
    {
        ResetEffect();
        visualEffect.SetBool("idleBolt", true);
        visualEffect.Play();
    }
    public void SetToBoltShoot()
    {
        ResetEffect();
        visualEffect.SetBool("shootBolt", true);
        visualEffect.Play();
    }
    public void SetToEvilIdle()
    {
        ResetEffect();
        visualEffect.SetBool("idleEvil", true);
        visualEffect.Play();
    }
    public void SetToEvilShoot()
    {
        ResetEffect();
        visualEffect.SetBool("shootEvil", true);
        visualEffect.Play();
    }
    public void SetToIceIdle()
    {
        ResetEffect();
        visualEffect.SetBool("idleIce", true);
        visualEffect.Play();
    }
    public void SetToIceShoot()
    {
        ResetEffect();
        visualEffect.SetBool("shootIce", true);
        visualEffect.Play();
    }
    public void SetToFireIdle()
    {
        ResetEffect();
        visualEffect.SetBool("idleFire", true);
        visualEffect.Play();
    }
    public void SetToFireShoot()
    {
        ResetEffect();
        visualEffect.SetBool("shootFire", true);
        visualEffect.Play();
    }

    // Update is called once per frame
    void Update()
    {
        // The Alpha keys are the number keys on the top row, not the numeric keypad.
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            SetToNeutralIdle();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            SetToNeutralShoot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            SetToBoltIdle();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            SetToBoltShoot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            SetToEvilIdle();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            SetToEvilShoot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            SetToIceIdle();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            SetToIceShoot();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            SetToFireIdle();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            // Key 0 comes last and maps to the tenth effect, which is fire shoot.
            SetToFireShoot();
        }
    }
}
