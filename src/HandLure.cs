/*
 * Switches a Playground particle lure between an idle gold loop and a green pulse when a hand
 * enters, with one-shot burst systems for enter and exit. Exit returns the lure to idle.
 */
using UnityEngine;
using System.Collections;

public class HandLure : MonoBehaviour
{
    public ParticlePlayground.PlaygroundParticlesC lure;
    public ParticleSystem handEnter;
    public ParticleSystem handExit;

    public void DebugTest()
    {
        StartCoroutine(Test());
    }

    IEnumerator Test()
    {
        // Loops until the coroutine is stopped, calling Enter and then Exit four seconds apart, so
        // each cycle takes eight seconds.
        while (true)
        {
            yield return new WaitForSeconds(4f);
            Enter();
            yield return new WaitForSeconds(4f);
            Exit();
        }
    }

    public void PlayIdle()
    {
        lure.Load("goldLoopNew");
        lure.Emit(true);
    }

    public void Enter()
    {
        handEnter.Play();
        lure.Load("greenPulseNew");
        lure.Emit(true);
    }

    public void Exit()
    {
        handExit.Play();
        PlayIdle();
    }
}
