/*
 * Builds a throwaway content root holding one shape template whose L parameter is D*2+T, points
 * GeometryTemplateManager at it, and checks how ExpressionHandler detects, evaluates and exports
 * such expressions. The collection keeps these tests from running alongside others using the
 * shared manager; the export test passes the parameter list directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.CatalogBuilder;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Xunit;
using P = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Param;

namespace Tests
{
    [Collection("GeometryTemplateManager")]
    public class Part007ExpressionTests
    {
        /// <summary>
        /// Only L has an expression; D and T are plain inputs, which is why every call for D
        /// expects no expression.
        /// </summary>
        static readonly List<P> Params = new List<P> { new P { Name = "D", Type = "LENGTH" }, new P { Name = "T", Type = "LENGTH" }, new P { Name = "L", Type = "LENGTH", Expression = "D*2+T" } };

        // A content root whose template "EXpr" has D, T and L = D*2+T.
        static void Template()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The folders EX and pr are the template name EXpr split after its second character;
            // index.json and param.xml both go there.
            var dir = Path.Combine(root, "Shape Templates", "EX", "pr");
            Directory.CreateDirectory(dir);
            new JSONScriptGroup { ScriptName = "EXpr", PartClassString = "Pipe", Engine = "Ipt" }.ToFile(Path.Combine(dir, "index.json"));
            var scripts = new ArrayOfScript();
            scripts.Add(new ArrayOfScript.Script { Name = "EXpr", Params = Params });
            scripts.ToFile(Path.Combine(dir, "param.xml"));
            GeometryTemplateManager.Initialize(root);
        }

        // The reload's steps: which sheet values are expressions, and what the expression gives.
        [Fact]
        public void DetectsAndEvaluatesExpressions()
        {
            Template();
            // D and L come from the sheet as strings while T exists only in the stored geometry
            // values, so evaluating L draws on both: 10*2+2.5 = 22.5, returned as the string
            // "22.5".
            var values = new SELLAVIADictionary<string, object> { ["D"] = "10", ["L"] = "22.5" };
            var stored = new JSONGeometryParamValues(true);
            stored.SetValue("T", 2.5);
            Assert.True(ExpressionHandler.IsScripParamExpression("EXpr", "L", stored));
            Assert.False(ExpressionHandler.IsScripParamExpression("EXpr", "D", stored));
            Assert.Equal("22.5", ExpressionHandler.Eval("EXpr", "L", values, stored, "geom_"));
            // A non-numeric D makes evaluation fail, which Eval reports as null instead of
            // throwing; D itself has no expression, so it also gives null.
            values["D"] = "x";
            Assert.Null(ExpressionHandler.Eval("EXpr", "L", values, stored, "geom_"));
            Assert.Null(ExpressionHandler.Eval("EXpr", "D", values, stored, "geom_"));
        }

        // The export's step: a parameter left to its expression becomes a formula over the geometry columns.
        [Fact]
        public void ExportsExpressionForMissingValueOnly()
        {
            var t = ExpressionHandler.ExpressionType.AsXlsx;
            // With no value, the expression becomes a spreadsheet formula whose names get the
            // geom_ prefix inside « » markers: D*2+T turns into =«geom_D»*2+«geom_T»; a given
            // value such as 7.0 is returned unchanged.
            Assert.Equal("=«geom_D»*2+«geom_T»", ExpressionHandler.GetScripParamExpression("EXpr", "L", null, Params, t, null));
            Assert.Equal(7.0, ExpressionHandler.GetScripParamExpression("EXpr", "L", 7.0, Params, t, null));
            Assert.Null(ExpressionHandler.GetScripParamExpression("EXpr", "D", null, Params, t, null));
        }
    }
}
