/*
 * A four-part string key running from company down to series, whose constructors fill the parts
 * left to right and leave the rest empty. CompareTo treats null and empty parts as equal by
 * turning both sides' nulls into empty strings before ordering them part by part. ToString prints
 * NOT SET for any null or empty part.
 */
using Omu.ValueInjecter;
using System;
using System.Linq;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Unset is string.Empty, default from bson is null.
    /// </summary>
    public struct Id : IComparable
    {
        public string CompanyName;
        public string ProjectName;
        public string MLevelName;
        public string MSeriesName;

        public Id(string companyName)
        {
            // Every field must be assigned before a struct constructor returns, so all four start
            // empty and CompanyName is then overwritten; the chained constructors build on this.
            CompanyName = string.Empty;
            ProjectName = string.Empty;
            MLevelName = string.Empty;
            MSeriesName = string.Empty;

            CompanyName = companyName;
        }

        public Id(string companyName, string projectName)
            : this(companyName)
        {
            ProjectName = projectName;
        }
        public Id(string companyName, string projectName, string mLevelName)
            : this(companyName, projectName)
        {
            MLevelName = mLevelName;
        }
        public Id(string companyName, string projectName, string mLevelName, string mSeriesName)
            : this(companyName, projectName, mLevelName)
        {
            MSeriesName = mSeriesName;
        }

        /// <summary>
        /// The null-to-empty step writes to this instance's own fields, so it changes the Id it is
        /// called on, not only the comparison.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (this.CompanyName == null)
            {
                this.CompanyName = string.Empty;
            }
            if (this.ProjectName == null)
            {
                this.ProjectName = string.Empty;
            }
            if (this.MLevelName == null)
            {
                this.MLevelName = string.Empty;
            }
            if (this.MSeriesName == null)
            {
                this.MSeriesName = string.Empty;
            }

            // The cast unboxes a copy, so the steps below change only that local copy; a non-Id
            // argument throws InvalidCastException and null throws NullReferenceException.
            var id = (Id)obj;

            if (id.CompanyName == null)
            {
                id.CompanyName = string.Empty;
            }
            if (id.ProjectName == null)
            {
                id.ProjectName = string.Empty;
            }
            if (id.MLevelName == null)
            {
                id.MLevelName = string.Empty;
            }
            if (id.MSeriesName == null)
            {
                id.MSeriesName = string.Empty;
            }

            // Example: a default Id (all null) compared with new Id("") (all empty) returns 0,
            // because both sides are normalised first.
            if (this.CompanyName == id.CompanyName &&
                this.ProjectName == id.ProjectName &&
                this.MLevelName == id.MLevelName  &&
                this.MSeriesName == id.MSeriesName)
            {
                return 0;
            }
            // Ids that differ are ordered field by field, from company down to series, by ordinal
            // string comparison.
            var result = string.CompareOrdinal(this.CompanyName, id.CompanyName);
            // Example: companies "A" and "A" tie, so projects "b" and "B" decide, and because
            // ordinal 'b' is above 'B' the result is positive.
            if (result == 0)
            {
                result = string.CompareOrdinal(this.ProjectName, id.ProjectName);
            }
            if (result == 0)
            {
                result = string.CompareOrdinal(this.MLevelName, id.MLevelName);
            }
            if (result == 0)
            {
                result = string.CompareOrdinal(this.MSeriesName, id.MSeriesName);
            }
            return result;
        }

        /// <summary>
        /// Example: new Id("C", "P") prints C.P.NOT SET.NOT SET.
        /// </summary>
        public override string ToString()
        {
            var company = string.IsNullOrEmpty(CompanyName) ? "NOT SET" : CompanyName;
            var project = string.IsNullOrEmpty(ProjectName) ? "NOT SET" : ProjectName;
            var mlevel = string.IsNullOrEmpty(MLevelName) ? "NOT SET" : MLevelName;
            var mseries = string.IsNullOrEmpty(MSeriesName) ? "NOT SET" : MSeriesName;

            return $"{company}.{project}.{mlevel}.{mseries}";
        }
    }
}
