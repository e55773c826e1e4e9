/*
 * A list of depth rows with a lookup by exact depth equality, which returns the first match or
 * null, and an in-place sort by ascending depth when Sort is called through an MValues reference.
 */
using System;
using System.Collections.Generic;

namespace BRADENO.BusinessObjects
{
    public class MValues : List<MValueRow>
    {
        public MValues()
        {
        }


        public MValueRow Row(double depth)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Depth == depth)
                {
                    return this[i];
                }
            }

            return null;
        }

        public void CreateEmptyMValueRow(double tiefe)
        {
            Add(new MValueRow(tiefe));
        }

        public void Sort()
        {
            base.Sort(Comparison);
        }

        private int Comparison(MValueRow rowA, MValueRow rowB)
        {
            return rowA.Depth.CompareTo(rowB.Depth);
        }
    }
}
