/*
 * Merges a freshly fetched ally list into an existing one by UserID, keeping the existing Ally
 * objects so their change events fire.
 */
using System.Collections.Generic;
 
public static class UpdateAllyList
{
    public static void Update(List<Ally> a_Old, List<Ally> a_New)
    {
        //Remove Friends
        a_Old.RemoveAll((oldAlly) =>
            {
                return a_New.Find((newAlly) => { return newAlly.UserID == oldAlly.UserID; }) == null;
            });
 
        //Add Friends
        {
            foreach (Ally newAlly in a_New)
            {
                // Matched allies are updated in place, and unmatched ones are appended as the same
                // instances from a_New. With duplicate IDs, Find takes the first match.
                Ally oldAlly = a_Old.Find((a) => { return a.UserID == newAlly.UserID; });
                 
                if (oldAlly != null)
                {
                    oldAlly.Name = newAlly.Name;
                    oldAlly.Rank = newAlly.Rank;
                    oldAlly.LastUsedUTC = newAlly.LastUsedUTC;
                    oldAlly.AssistingUnit = newAlly.AssistingUnit;
                }
                else
                {
                    a_Old.Add(newAlly);
                }
            }
        }
    }
}
