/*
 * Static helpers that read category and part class names from SchemaUtils.ActualSchema. The
 * category list is cached in a static field until DelCatagoryList discards it. ComponentList is
 * rebuilt and sorted on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.Infrastructure.ContentTools.Storage;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
    using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
    /// <summary>
    /// List of properties used to further filter components.
    /// </summary>
    public static class PropertiesLists
    {
        private static ArrayList m_catagoryList;
        public static ArrayList GetCatagoryList()
        {
            if (m_catagoryList == null)
            {
                // Copied once into a new ArrayList; every caller then gets this same shared
                // instance.
                m_catagoryList = new ArrayList(SchemaUtils.ActualSchema.getCategoryDefinitionList());
            }
            return m_catagoryList;
        }

        public static void DelCatagoryList()
        {
            if (m_catagoryList != null)
            {
                // Clearing before dropping also empties any list a caller obtained earlier.
                m_catagoryList.Clear();
            }
            m_catagoryList = null;
        }

        public static ArrayList ComponentList(string category)
        {
            ArrayList al = new ArrayList();
            // An unknown category yields null here, so the result is an empty list.
            List<PartClassSchema> pcs = SchemaUtils.ActualSchema.getCategory(category);
            if(pcs != null)
            {
                for (int i = 0; i < pcs.Count; i++)
                {
                    string name = pcs[i].Name;
                    al.Add(name);
                }
            }
            // ArrayList.Sort uses the default comparer, which orders strings by the current
            // culture.
            al.Sort();
            return al;
        }
    }
}
