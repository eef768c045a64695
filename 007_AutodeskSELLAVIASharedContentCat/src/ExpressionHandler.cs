using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Script = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Expressions of geometry template parameters (Script.Param.Expression): arithmetic over the
    /// other parameters of the same template, e.g. "D*2+T". A parameter with an expression whose
    /// value is null takes the expression's result.
    /// </summary>
    public static class ExpressionHandler
    {
        public enum ExpressionType
        {
            /// <summary>
            /// A sheet formula over the "geom_" columns of the same row ("=«geom_D»*2").
            /// </summary>
            AsXlsx
        }

        static readonly Regex Names = new Regex(@"[A-Za-z_][A-Za-z0-9_]*");

        static Script.Param FindParam(string script, string param)
        {
            Script s = GeometryTemplateManager.Instance.FindScript(script);
            return s == null ? null : s.Params.FirstOrDefault(p => p.ParamName == param);
        }

        /// <summary>
        /// The value to export for a parameter: the value itself, or, when it is null and the
        /// parameter has an expression, the expression in the asked form.
        /// </summary>
        public static object GetScripParamExpression(string script, string param, object value, List<Script.Param> scriptParams, ExpressionType type, JSONGeometryParamValues values)
        {
            Script.Param p = scriptParams.FirstOrDefault(x => x.ParamName == param);
            if (value != null || p == null || string.IsNullOrEmpty(p.Expression))
                return value;
            return "=" + Names.Replace(p.Expression, m => scriptParams.Any(x => x.ParamName == m.Value) ? "«geom_" + m.Value + "»" : m.Value);
        }

        /// <summary>
        /// True when the template's parameter has an expression.
        /// </summary>
        public static bool IsScripParamExpression(string script, string param, JSONGeometryParamValues values)
        {
            Script.Param p = FindParam(script, param);
            return p != null && !string.IsNullOrEmpty(p.Expression);
        }

        /// <summary>
        /// The parameter's expression evaluated with the values (names may carry the column
        /// prefix), falling back to paramValues, as invariant text ("12.5"); null when the
        /// parameter has no expression or it cannot be evaluated.
        /// </summary>
        public static object Eval(string script, string param, SELLAVIADictionary<string, object> values, JSONGeometryParamValues paramValues, string prefix)
        {
            Script.Param p = FindParam(script, param);
            if (p == null || string.IsNullOrEmpty(p.Expression))
                return null;
            string expression = Names.Replace(p.Expression, m =>
            {
                string name = !string.IsNullOrEmpty(prefix) && m.Value.StartsWith(prefix) ? m.Value.Substring(prefix.Length) : m.Value;
                object v;
                if ((!values.TryGetValue(name, out v) || v == null) && paramValues != null)
                    paramValues.Properties.TryGetValue(name, out v);
                return v == null ? m.Value : "(" + Convert.ToString(v, CultureInfo.InvariantCulture) + ")";
            });
            try
            {
                return HelperUtils.MathEvaluate(expression).ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
