/*
 * Data holders for a catalog validation report. Each report names its Excel file and keeps
 * separate lists of errors, warnings and notes, plus a summary of counts. ValidationIssue equality
 * rests on its ToString text, part class plus description. Two issues with the same part class and
 * description therefore compare equal in list lookups and hash sets.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    //used to compare current content information with baseline content
    public class ValidationIssue
    {
        public string IssueDescription { get; set; }
        public string PartClass { get; set; }
        public int count { get; set; }//baseline count is 1 and also can be counter
        public List<String> RelatedFamiles { get; set; }

        public ValidationIssue(string description)
        {
            IssueDescription = description;
            RelatedFamiles = new List<string>();
            // Starts at 1 so a newly created issue already counts its first occurrence.
            count = 1;
        }

        public override string ToString()
        {
            return PartClass + " " + IssueDescription;
        }

        public override int GetHashCode()
        {
            // XOR of both hashes, so issues that are equal by ToString, having the same part class
            // and description, get the same hash. Both PartClass and IssueDescription must be
            // non-null here, or GetHashCode throws.
            return PartClass.GetHashCode() ^ IssueDescription.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj==null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            // Compares text, not type: any object whose ToString gives the same string counts as
            // equal. Example: PartClass "Pipe" and description "Missing size" give "Pipe Missing
            // size".
            if (!obj.ToString().Equals(this.ToString()))
            {
                return false;
            }

            return true;
        }
    }

    //store a validation report information for each mpfd file
    public class ValidationReportDefiniton
    {
        public string FileName { get; set; } //Excel file name
        public List<ValidationIssue> Errors { get; set; }
        public List<ValidationIssue> Warnings { get; set; }
        public List<ValidationIssue> Notes { get; set; }
        public ValidationSummary ResultSummary { get; set; }

        public ValidationReportDefiniton(string excelFileName)
        {
            FileName = excelFileName;
            Errors = new List<ValidationIssue>();
            Warnings = new List<ValidationIssue>();
            Notes = new List<ValidationIssue>();
            ResultSummary = new ValidationSummary();
        }
    }

    public class ValidationSummary
    {
        public int ErrorNum { get; set; }
        public int WarningNum { get; set; }
        public int NoteNum { get; set; }
        public int FamilyNum { get; set; }
        public int PartNum { get; set; }
        public int DataBasedPartDependencyNum { get; set; }

        public ValidationSummary()
        {
            ErrorNum = 0;
            WarningNum = 0;
            NoteNum = 0;
            FamilyNum = 0;
            PartNum = 0;
            DataBasedPartDependencyNum = 0;
        }
    }
}
