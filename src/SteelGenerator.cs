using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks steel as time elapsed since GenerationStartTime; the stored amount is the elapsed time
/// divided by seconds per steel, up to capacity.
/// </summary>
public class SteelGenerator
{
	public SteelGenerator(int a_SteelSeconds)
	{
		this.GenerationStartTime = SteelSecondsToStartTime(a_SteelSeconds);
		this.LastCollectTime     = this.GenerationStartTime;
	}

	public SteelGenerator(int a_SteelSeconds, System.DateTime a_ReferenceTime)
	{
		this.GenerationStartTime = SteelSecondsToStartTime(a_SteelSeconds, a_ReferenceTime);
		this.LastCollectTime     = this.GenerationStartTime;
	}

	public SteelGenerator(SteelGenerator a_SteelGenerator)
	{
		this.GenerationStartTime = a_SteelGenerator.GenerationStartTime;
		// LastCollectTime is reset to the start time instead of copied; the collection history is
		// copied as a new list.
		this.LastCollectTime     = this.GenerationStartTime;
		this.m_Collections       = a_SteelGenerator.CloneSteelCollections ();
	}

	public System.DateTime GenerationStartTime { get; private set; }

	public System.DateTime LastCollectTime { get; private set; }

	public event Action<int> GeneratorEmptied;

	public int GetGeneratedSteelAndReset(StructurePlacement a_StructurePlacement)
	{
		DateTime timeNow = Player.Get().NowUTC;
		TimeSpan diff = timeNow - this.GenerationStartTime;

		// calculate the number of seconds it would take to generate steel that is fully accumulated in the
		// generator. this may or may not be capped.
		int diffInSeconds = (int)Math.Floor( Math.Min( diff.TotalSeconds, int.MaxValue ) );

		// now determine if this value is capped or not (depends on if we hit max capacity). if there is excess time,
		// our next generation start time is actually time progressed up to the capacity time. one can picture a
		// filling glass of beer, where once it fills up it stays there until you remove the beer, so in collecting it
		// we remove and distil a mug of beer, then start the glass in a fresh filling up consistent state with
		// all the time filling it up being correct to the fill rate.
		bool capped;
		float collectedSeconds;
		int generatedSteel = CalculateGeneratedSteel( a_StructurePlacement, diffInSeconds, out capped, out collectedSeconds );

		if ( generatedSteel > 0 )
		{
			if ( capped )
			{
				// adjust the generation start time based on how many seconds into a new steel
				// generation we may have gotten to.
				double diffTimeInSecs = diff.TotalSeconds - collectedSeconds;
				// When capped, only the fraction of a second is carried over, so all time beyond
				// capacity is thrown away. For example, 1000.4 s at capacity 600 s leaves 0.4 s.
				double secondsIntoNextSteel = diffTimeInSecs - Mathf.FloorToInt( ( float )diffTimeInSecs );

				DateTime generationStartTime = SteelSecondsToStartTime( secondsIntoNextSteel );
				this.GenerationStartTime = generationStartTime;
			}
			else
			{
				// if this is not true, it is possible (rarely) that the user has tried to collect
				// the same generated steel more than once. this could happen if the user goes to the
				// game while offline, then goes online. the intent here is to deny duplicate steel gen
				// by validating timestamp ordering. a not so obvious scenario where this will happen
				// is when the game client's own internal clock has been moved forward. another instance
				// in which this will happen is when the client-side cache is used but we're not at
				// max capacity.
				double diffTimeInSecs = diff.TotalSeconds - collectedSeconds;
				// When not capped, the leftover time is kept as progress toward the next unit. For
				// example, 150 s at 60 s per steel gives 2 steel and restarts at 30 s.
				DateTime generationStartTime = SteelSecondsToStartTime( diffTimeInSecs );
				this.GenerationStartTime = generationStartTime;
			}

      		this.LastCollectTime = timeNow;

			// add a new collection history entry
			this.m_Collections.Add(new SteelCollection(generatedSteel, timeNow));

			if(GeneratorEmptied != null)
			{
				GeneratorEmptied(generatedSteel);
			}
		}

		return generatedSteel;
	}

	public int GetGeneratedSteel(StructurePlacement a_StructurePlacement) {
		DateTime timeNow = Player.Get().NowUTC;
		TimeSpan diff = timeNow - this.GenerationStartTime;

		// calculate the number of seconds it would take to generate steel that is fully accumulated in the
		// generator. this may or may not be capped.
		int diffInSeconds = (int)Math.Floor( Math.Min( diff.TotalSeconds, int.MaxValue ) );

		// now determine if this value is capped or not (depends on if we hit max capacity). if there is excess time,
		// our next generation start time is actually time progressed up to the capacity time. one can picture a
		// filling glass of beer, where once it fills up it stays there until you remove the beer, so in collecting it
		// we remove and distil a mug of beer, then start the glass in a fresh filling up consistent state with
		// all the time filling it up being correct to the fill rate.
		bool capped;
		float collectedSeconds;
		int generatedSteel = CalculateGeneratedSteel( a_StructurePlacement, diffInSeconds, out capped, out collectedSeconds );

		return generatedSteel;
	}

	// private methods
	private int CalculateGeneratedSteel( StructurePlacement a_StructurePlacement, int a_ElapsedSeconds, out bool a_Capped, out float a_CollectedSeconds )
	{
		GameData.StructureDefinition data;
		GameData.FindValidStructureDefinition( a_StructurePlacement.StructureType, a_StructurePlacement.Level, out data );

		// formula:
		// generatedSteel = ( int )( interval / steelTimeSeconds )
		int generatedSteel = a_ElapsedSeconds / data.m_SecondsPerSteel;
		a_Capped = false;

		// cap.
		if ( generatedSteel > data.m_Capacity )
		{
			a_Capped = true;
			generatedSteel = data.m_Capacity;
		}

		// Whole seconds used up by the collected steel; whatever remains is carried over by the
		// caller.
		a_CollectedSeconds = generatedSteel * data.m_SecondsPerSteel;
		return generatedSteel;
	}

	public bool TryGetSteelSeconds( out double a_SteelSeconds )
	{
		DateTime nowUTC;
		if ( Player.TryGetValidNowUTC( out nowUTC ) )
		{
			a_SteelSeconds = StartTimeToSteelSeconds ( GenerationStartTime, nowUTC );
			return true;
		}
		else
		{
			a_SteelSeconds = 0;
			return false;
		}
	}

	public List<SteelCollection> CloneSteelCollections () {
		return new List<SteelCollection> (this.m_Collections);
	}

	public List<SteelCollection> GetSteelCollections () {
		return this.m_Collections;
	}

	/// <summary>
	/// Removes as many entries from the front as the passed list holds; the entries themselves are
	/// not compared. It throws if the count is greater than the history.
	/// </summary>
	public void RemoveSteelCollections ( List<SteelCollection> a_SteelCollections ) {
		// the assumption here is that a_SteelCollections is an array with the same
		// first n items as those in m_Collections
		int count = a_SteelCollections.Count;
		if ( count == 0) {
			// if the input array is empty,
			// avoid doing expensive array copy
			return;
		}

		this.m_Collections.RemoveRange ( 0, a_SteelCollections.Count );
	}

  	public struct SteelCollection
  	{
		public readonly int SteelCollected;
       	public readonly DateTime CollectionTime;

		public SteelCollection ( int a_SteelCollected, DateTime a_CollectionTime ) {
			this.SteelCollected = a_SteelCollected;
			this.CollectionTime = a_CollectionTime;
		}
  	}

	// the static methods here are helper functions
  	private static DateTime SteelSecondsToStartTime( double a_SteelSeconds ) {
  		return SteelSecondsToStartTime( a_SteelSeconds, Player.Get().NowUTC );
  	}

	private static DateTime SteelSecondsToStartTime( double a_SteelSeconds, DateTime a_ReferenceTime ) {
		return a_ReferenceTime - TimeSpan.FromSeconds( a_SteelSeconds );
	}

	private static double StartTimeToSteelSeconds( DateTime a_StartTime, DateTime a_ReferenceTime ) {
		return ( a_ReferenceTime - a_StartTime ).TotalSeconds;
	}

	private List<SteelCollection> m_Collections = new List<SteelCollection>();
}
