/*
 * Singleton component that runs one FlowMachine asset. On Awake it enters the asset's default
 * state, and afterwards it forwards triggers and state lookups to it. A second instance destroys
 * itself instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

public class WindowFlow : Singleton<WindowFlow>
{
	[SerializeField]
    FlowMachine	m_flowAsset;
    [SerializeField]
    string      m_defaultState;
    
    FlowMachine m_flow;
    
    public State ActiveState { get { return m_flow.ActiveState; } }
    
    void Awake () 
    {
    	if (Instance != this)
    	{
    		DestroyImmediate(this);
    	}
    	else
    	{
    		Initialise();
    	}
	}

    public void Reset()
	{
		// Exits every active state, waiting for any running transition to finish, then enters the
		// default state again.
		StartCoroutine( ResetFlow());
	}

	IEnumerator ResetFlow()
	{
		yield return m_flow.ExitAllStates();
		yield return m_flow.Enter(m_defaultState);
	}

	public void Initialise()
    {
	    // The serialized asset itself is used, not a copy, so all runtime flow state lives on that
	    // shared asset.
	    m_flow = m_flowAsset;
		m_flow.Initialise(this);
        StartCoroutine(m_flow.Enter(m_defaultState));
    }

    public State Trigger(string stateName)
    {
        return m_flow.Trigger(stateName);
    }

    public State Trigger<T>(string stateName, T context)
    {
       return  m_flow.Trigger(stateName, context);
    }

    public State GetState(string stateName)
	{
		return m_flow.GetState(stateName);
	}
}
