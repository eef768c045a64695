/*
 * A WPF Border that hosts a PreviewWindowHost and forwards two dependency properties to it.
 * Setting SFFPath makes the host load that file. Setting SFFMetaData walks nested dictionaries
 * under RefPoints, Calcs and Ports. Reference points and connectors are passed to the host, and
 * calculations are flattened into a tooltip.
 */
using System.Dynamic;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using Autodesk.Infrastructure.ContentTools;
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
  public class SFFPreview : Border
  {
    public static readonly DependencyProperty SFFPathProperty;
    public static readonly DependencyProperty SFFMetaDataProperty;

    static SFFPreview()
    {
      SFFPathProperty = 
          DependencyProperty.Register("SFFPath",
              typeof(string), typeof(SFFPreview),
              new FrameworkPropertyMetadata((string)null,
                  FrameworkPropertyMetadataOptions.AffectsRender,
                  new PropertyChangedCallback(OnSFFPathPropertyChanged)));

      SFFMetaDataProperty = 
          DependencyProperty.Register("SFFMetaData",
              typeof(ExpandoObject), typeof(SFFPreview),
              new FrameworkPropertyMetadata((ExpandoObject)null,
                  FrameworkPropertyMetadataOptions.AffectsRender,
                  new PropertyChangedCallback(OnSFFMetaDataPropertyChanged)));

      // Makes style lookup use SFFPreview's own type as the default style key, not Border's.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SFFPreview),
        new FrameworkPropertyMetadata(typeof(SFFPreview)));
    }

    public SFFPreview()
    {
      // Both change callbacks cast Child to PreviewWindowHost, so replacing Child with another
      // element would break them.
      Child = new PreviewWindowHost(FilePathUtils.TexturePath);
    }

    private static void OnSFFPathPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      var sffPreview = source as SFFPreview;
      var sffPath = e.NewValue as string;

      var previewWindow = sffPreview.Child as PreviewWindowHost;
      previewWindow.LoadSFF(sffPath);
    }

    private static void OnSFFMetaDataPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      // A null value or a non-ExpandoObject value returns before anything changes, so the previous
      // tooltip and points stay.
      dynamic tempMd = e.NewValue as ExpandoObject;
      if (tempMd == null) return;

      var sffPreview = source as SFFPreview;
      // The tooltip is cleared first, so metadata without calculations does not keep a stale
      // tooltip.
      sffPreview.ToolTip = null;
      var previewWindow = sffPreview.Child as PreviewWindowHost;

      // Load Ref Points
      try
      {
        // Each section has its own empty catch. A missing RefPoints, Calcs or Ports member or bad
        // data aborts only that section, and the other sections still load.
        processRefPoints(previewWindow, tempMd.RefPoints.Body);
      }
      catch { }

      // Load Calculations
      try
      {
        StringBuilder sb = new StringBuilder();
        processCalcs(sb, string.Empty, tempMd.Calcs.Body);
        if (sb.Length > 0) sffPreview.ToolTip = sb.ToString();
      }
      catch { }

      // Load Connectors
      try
      {
        processConnectors(previewWindow, tempMd.Ports.Body);
      }
      catch { }
    }

    /// <summary>
    /// Nested ExpandoObjects match IDictionary&lt;string, object&gt;, so the walk recurses to any
    /// depth. Each leaf is named by its innermost key.
    /// </summary>
    static void processRefPoints(PreviewWindowHost preview, object entry, string name = null)
    {
      if (entry == null) return;

      if (entry is IDictionary<string, object> dict)
      {
        foreach (var kvp in dict)
        {
          processRefPoints(preview, kvp.Value, kvp.Key);
        }

        return;
      }

      if (entry is string str && !string.IsNullOrEmpty(str))
      {
        if (name == null) return;
        var arr = str.Split(';');
        // A leaf must be exactly three semicolon-separated numbers in invariant culture. For
        // example, "1.5;2;-3" adds a point at (1.5, 2, -3), while "1,2,3" or "1;2" is ignored.
        if (arr.Length != 3) return;
        if (double.TryParse(arr[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val0)
            && double.TryParse(arr[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val1)
            && double.TryParse(arr[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val2))
        {
          preview.AddRefPoint(name, val0, val1, val2);
        }
      }
    }

    static void processConnectors(PreviewWindowHost preview, object entry, string name = null)
    {
      if (entry == null) return;

      if (entry is IDictionary<string, object> dict)
      {
        foreach (var kvp in dict)
        {
          processConnectors(preview, kvp.Value, kvp.Key);
        }

        return;
      }

      // A leaf list holds two points, each a list of three values. The casts need boxed doubles,
      // so integers, or lists shorter than expected, throw to the caller's catch.
      if (entry is IList<object> list)
      {
        var ptA = list[0] as IList<object>;
        var ptB = list[1] as IList<object>;
        if (ptA == null || ptB == null) return;
        preview.AddConnector(name, (double)ptA[0], (double)ptA[1], (double)ptA[2],
                                    (double)ptB[0], (double)ptB[1], (double)ptB[2]);
      }
    }

    static void processCalcs(StringBuilder sb, string name, object entry, string prefix = null)
    {
      if (entry == null) return;

      // The name path is joined with underscores. For example, Body {A: {B: 5}} starts with an
      // empty name, so the prefix is "", then "A", then "A_B", and the line "A_B: 5" is written.
      if (!string.IsNullOrEmpty(prefix)) prefix = $"{prefix}_{name}";
      else prefix = name;

      if (entry is IDictionary<string, object> dict)
      {
        foreach (var kvp in dict)
        {
          processCalcs(sb, kvp.Key, kvp.Value, prefix);
        }

        return;
      }

      // Any non-dictionary leaf is written through ToString, one line per value, in dictionary
      // order.
      var str = entry.ToString();
      sb.AppendFormat("{0}: {1}\n", prefix, str);
    }

    public string SFFPath
    {
      get { return (string)GetValue(SFFPathProperty); }
      set { SetValue(SFFPathProperty, value); }
    }

    public ExpandoObject SFFMetaData
    {
      get { return (ExpandoObject)GetValue(SFFMetaDataProperty); }
      set { SetValue(SFFMetaDataProperty, value); }
    }
  }
}
