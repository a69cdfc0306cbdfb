/*
 * Splits a non-negative double into base-1000 digit groups, stored as strings in numberTuples with
 * the most significant group first. It then renders those groups as plain digits, comma-grouped
 * text, a short decimal form or a scale word. loadTuples must run first: it clears numberTuples,
 * builds the two static lookup lists on first use, and fills the groups by recursion through
 * addTuple and addSubThousandTuple. Every instance then shares those static lists. The rendering
 * methods only read numberTuples and reuse one StringBuilder, so each string they return is a new
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

 public sealed class DoubleToString
{
   /// <summary>
   /// Holds "000" to "999", indexed by value, for every group after the first; those groups keep
   /// their leading zeros.
   /// </summary>
   static List<String> allTuples = new List<string>();
   /// <summary>
   /// Holds "0" to "99" without padding, used for the leading group so that 7005 starts with "7"
   /// rather than "007".
   /// </summary>
   static List<String> nonZeroLeadTuples = new List<string>();

   public static List<string> numberNamesForTupleCount = new List<string>();

   /// <summary>
   /// Filled by loadTuples; 1234567 yields "1", "234", "567".
   /// </summary>
   public List<string> numberTuples = new List<string>(15);

   StringBuilder numberString = new StringBuilder(12);

   string separator = ",";

   string decimalPoint = ".";

   public DoubleToString()
   {

   }

   public string digits()
   {
      numberString.Length = 0;

      for(int i = 0; i < numberTuples.Count; i++)
      {
         numberString.Append(numberTuples[i]);
      }

      return numberString.ToString();
   }

   public string numberForTuples(int tupleCount)
   {
      numberString.Length = 0;

      // When every group fits, all groups are joined, so three groups with tupleCount 3 give
      // "1,234,567". Otherwise only the first two groups show, as "1.234", which needs at least
      // two groups.
      if (numberTuples.Count <= tupleCount)
      {
         for (int i = 0; i < numberTuples.Count; i++)
         {
            if (i > 0)
               numberString.Append(separator);

            numberString.Append(numberTuples[i]);
         }

         return numberString.ToString();
      }

      else
      {
         numberString.Append(numberTuples[0]);
         numberString.Append(decimalPoint);
         numberString.Append(numberTuples[1]);

         return numberString.ToString();
      }
   }

   public void loadTuples(double theNumber)
   {
      numberTuples.Clear ();

      // Rebuilding both lists when either one is empty keeps them in step.
      if (allTuples.Count == 0 || nonZeroLeadTuples.Count == 0)
      {
         allTuples.Clear ();
         nonZeroLeadTuples.Clear ();
         for (int i = 0; i < 1000; i++)
         {
            allTuples.Add (i.ToString ("D3"));

            if (i < 100)
               nonZeroLeadTuples.Add (i.ToString ());
         }
      }

      addTuple(theNumber);
   }

   void addSubThousandTuple(double theNumber)
   {
      // The cast drops any fraction carried down from addTuple, so 1.234567 becomes 1.
      int tuple = (int)theNumber;
      if (tuple < 0)
      {
         numberTuples.Add (nonZeroLeadTuples[0]);
         return;
      }

      if (tuple < 100)
         numberTuples.Add (nonZeroLeadTuples[tuple]);
      else
         numberTuples.Add(allTuples[tuple]);
   }

   void addTuple (double theNumber)
   {
      if (theNumber < 1000)
      {
         addSubThousandTuple (theNumber);
         return;
      }

      // The quotient is not floored, so its fraction rides into the next call. For 1234567,
      // 1234.567 is passed on and lastTupleValue is 1234567 - 1234*1000 = 567.
      double remainder = theNumber / 1000;

      double lastTupleValue = theNumber - Math.Floor(remainder) * 1000;

      int tuple = (int)lastTupleValue;
      // Recursing before adding puts the higher groups first in the list.
      addTuple (remainder);
      numberTuples.Add (allTuples [tuple]);
   }

   public string numberExponent()
   {
      // Three groups give (3-1)*3 = 6, so the result is "x10e6".
      int maxExponent = (numberTuples.Count - 1) * 3;
      return "x10e" + maxExponent;
   }

   public string numberName()
   {
      if (numberNamesForTupleCount.Count == 0)
         buildNumberValues ();

      MDebug.LogBlue ("tuple count: " + numberTuples.Count);
      MDebug.LogBlue ("name count: " + numberNamesForTupleCount.Count);

      // Names are indexed by group count: one group maps to "hundred" and three to "million". The
      // table has 35 entries, so 35 or more groups fall back to the exponent text.
      if (numberTuples.Count >= numberNamesForTupleCount.Count)
      {
         return numberExponent ();
      }
      else
         return numberNamesForTupleCount [numberTuples.Count];
   }

	 private static void buildNumberValues()
	 {
      // Index 0 is reached only while numberTuples is empty, since loadTuples always adds at least
      // one group.
      numberNamesForTupleCount.Add("hundred");
      numberNamesForTupleCount.Add("hundred");
      numberNamesForTupleCount.Add("thousand");
      numberNamesForTupleCount.Add("million");
      numberNamesForTupleCount.Add("billion");
      numberNamesForTupleCount.Add("trillion");
      numberNamesForTupleCount.Add("quadrillion");
      numberNamesForTupleCount.Add("quintillion");
      numberNamesForTupleCount.Add("sextillion");
      numberNamesForTupleCount.Add("septillion");
      numberNamesForTupleCount.Add("octillion");
      numberNamesForTupleCount.Add("nonillion");
      numberNamesForTupleCount.Add("decillion");
      numberNamesForTupleCount.Add("undecillion");
      numberNamesForTupleCount.Add("duodecillion");
      numberNamesForTupleCount.Add("tredecillion");
      numberNamesForTupleCount.Add("quattuordecillion");
      numberNamesForTupleCount.Add("quindecillion");
      numberNamesForTupleCount.Add("sexdecillion");
      numberNamesForTupleCount.Add("septendecillion");
      numberNamesForTupleCount.Add("octodecillion");
      numberNamesForTupleCount.Add("novemdecillion");
      numberNamesForTupleCount.Add("vigintillion");
      numberNamesForTupleCount.Add("unvigintillion");
      numberNamesForTupleCount.Add("duovigintillion");
      numberNamesForTupleCount.Add("trevigintillion");
      numberNamesForTupleCount.Add("quattuorvigintillion");
      numberNamesForTupleCount.Add("quinvigintillion");
      numberNamesForTupleCount.Add("sexvigintillion");
      numberNamesForTupleCount.Add("septenvigintillion");
      numberNamesForTupleCount.Add("octovigintillion");
      numberNamesForTupleCount.Add("novemvigintillion");
      numberNamesForTupleCount.Add("trigintillion");
      numberNamesForTupleCount.Add("untrigintillion");
      numberNamesForTupleCount.Add("duotrigintillion");
   }
}
