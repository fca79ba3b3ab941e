/*
 * An inclusive integer interval. IsWithin is true when Begin ≤ value ≤ End, so Range(3,5) contains
 * 3, 4 and 5. A Begin greater than End contains nothing.
 */
using System;

public class Range
{
	public int Begin;
	public int End;

    public Range()
	{
		Begin = 0;
		End = 0;
	}

	public Range(int value)
	{
		Begin = value;
		End = value;
	}

	public Range(int begin, int end)
	{
		Begin = begin;
		End = end;
	}
	
	public bool IsWithin(int a_Value)
	{
		return a_Value >= Begin && a_Value <= End;
	}
	
	
}
