/*
 * Assigns the player to A/B test groups. A numeric ID is reduced to its smallest divisor, and a
 * group is chosen when that number appears in a test definition's list. Manual overrides for each
 * affected feature take precedence.
 */
using UnityEngine;
using System.Collections.Generic;
using Definitions;

using System;

public class TestDirector : SceneSingleton<TestDirector> 
{
	public MonstersDatabase MonstersDatabase;
	public bool DebugMode;
	public enum TestState
	{
		control,
		a,
		b,
		c,
		d,
		e
	}
	public long FenbelioID = 1;
	public int MyPrimeNumber = 1;
	public Dictionary<string, TestState> SpecialTestGroups;

	void Awake()
	{
		MonstersDatabase = MonstersDatabase.Instance;
		SpecialTestGroups = new Dictionary<string, TestState>();
		// With the default ID of 1, this yields 1.
		MyPrimeNumber = getPrimeNumber( FenbelioID );
	}

	void Update()
	{

	}

	public TestState UseThisState( string affects )
	{
		if( SpecialTestGroups.ContainsKey( affects ) )
		{
			return SpecialTestGroups[ affects ];
		}
		TestState testState = TestState.control;
		foreach( var AB in MonstersDatabase.ABTestDefinitions )
		{
			if( AB.Affects == affects )
			{
				// BinarySearch finds the value only if the list is sorted ascending. The first
				// matching definition wins, and its Group must be an exact enum name or Enum.Parse
				// throws.
				if( AB.PrimeNumbes.BinarySearch( this.MyPrimeNumber ) > -1 )
				{
					testState = ( TestState )Enum.Parse( typeof( TestState ), AB.Group );
					break;
				}
			}
		}
		return testState;
	}

	public void SubmitSpecialTestState( string affects, string testGroup )
	{
		TestState state;
		try
		{
			// Lowercasing matches the enum names; any parse failure, including a null group, falls
			// back to control.
			state = ( TestState )Enum.Parse( typeof( TestState ), testGroup.ToLower() );
		}
		catch
		{
			state = TestState.control;
		}
		if( SpecialTestGroups.ContainsKey( affects ) )
		{
			SpecialTestGroups[ affects ] = state;
		}
		else
		{
			SpecialTestGroups.Add( affects, state );
		}
	}

	public void SubmitFenbelioID( string id )
	{
		long parsedID;
		// IDs of 1 or less and non-numeric text are ignored.
		if( Int64.TryParse( id, out parsedID ) && parsedID > 1 )
		{
			this.FenbelioID = parsedID;
			this.MyPrimeNumber = getPrimeNumber( this.FenbelioID );
		}

	}

	private int getPrimeNumber( long id )
	{
		if( id < 2 )
		{
			return 1;
		}
		int prime = 1;
		// Returns the first divisor the loop finds, or 1 when it finds none: 15 gives 3 and 7
		// gives 1.
		for( long n = 2; n < id / 2 && n <= id / n; n++ )
		{
			if( id % n == 0 )
			{
				prime = ( int )n;
				break;
			}
		}

		return prime;
	}
}
