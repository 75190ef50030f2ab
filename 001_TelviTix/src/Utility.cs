/*
 * Walks a WPF visual tree depth-first and applies translated text from Translate to each named
 * FrameworkElement it reaches. Each such element can get a tooltip and, depending on its control
 * type, a header, its content, or the text of an inner TextBlock. Lookup keys are tried first as
 * the element name alone and then qualified by the nearest named ancestor, so one name can be
 * translated differently under different parents. Items of any ItemsControl that are property-grid
 * PropertyItems also get translated display names. GetVisualTreeInfo is the public entry: it
 * resets a static builder, starts the recursion at the given root with an empty parent name, and
 * returns that builder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.XPath;
using System.Windows.Controls.Primitives;
using System.Timers;
using Xceed.Wpf.Toolkit.PropertyGrid;
using LogUtility;


namespace TelviTix
{
	/// <summary>
	/// Class Utility
	/// </summary>
    class Utility
    {
        /// <summary>
        /// The sb list controls
        /// </summary>
        static StringBuilder sbListControls;

        /// <summary>
        /// Gets the visual tree info.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>StringBuilder.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static StringBuilder GetVisualTreeInfo(Visual element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // This replaces the shared static builder on every call, so two walks running at the
            // same time would share one builder.
            sbListControls = new StringBuilder();
            Utility utility = new Utility();

            // Pour l'élément de départ, pas de niveau parent
            utility.GetControlsList(element, 0, "");

            return sbListControls;
        }



        /// <summary>
        /// Gets the controls list.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="level">The level.</param>
        /// <param name="parentName">Name of the parent.</param>
        private void GetControlsList(Visual control, int level, string parentName)
        {
            // Only direct visual children are visited here; deeper levels are reached through the
            // recursive call at the end of the loop.
            int childNumber = VisualTreeHelper.GetChildrenCount(control);

            for (int i = 0; i <= childNumber - 1; i++)
            {
                Visual uiContainer = (Visual)VisualTreeHelper.GetChild(control, i);
                string elementName = "";

                // Vérifie si l'élément est un FrameworkElement
                if (uiContainer is FrameworkElement)
                {
                    FrameworkElement element = (FrameworkElement)uiContainer;

                    // Main Control

                    string text = "";
                    // Unnamed elements produce no lookup key, so they keep their tooltip and text
                    // unchanged.
                    if (element.Name != "")
                    {
                        text = GetTooltip(element.Name, parentName);
                        elementName = element.Name;
                    }

                    // GetString can return null when no entry matches, so both null and empty
                    // results leave the element's existing tooltip in place.
                    if ((text != null) && (text != ""))
                    {
                        System.Windows.Controls.ToolTip toolTip = new System.Windows.Controls.ToolTip();
                        toolTip.Content = text;
                        element.ToolTip = toolTip;
                    }



                    // Only translate named elements
                    if (element.Name != "")
                    {
                        text = GetContent(element.Name, parentName);
                        if ((text != null) && (text != ""))
                        {
                            // GroupBox derives from ContentControl, so it must be tested before
                            // the ContentControl branch; otherwise its content would be replaced
                            // instead of its header.
                            if (uiContainer is System.Windows.Controls.MenuItem)
                            {
                                ((System.Windows.Controls.MenuItem)uiContainer).Header = text;
                            }
                            else if (uiContainer is System.Windows.Controls.GroupBox)
                            {
                                ((System.Windows.Controls.GroupBox)uiContainer).Header = text;
                            }
                            else if (uiContainer is System.Windows.Controls.ContentControl)
                            {
                                // Si le container ContentControl contient un TextBlock il faut changer le text du TextBlock sinon le texte du container
                                System.Windows.Controls.ContentControl cc = (System.Windows.Controls.ContentControl)uiContainer;

                                // Writing into an existing TextBlock keeps that block's
                                // formatting, whereas assigning to Content would swap the block
                                // for a plain string.
                                if (cc.Content is System.Windows.Controls.TextBlock)
                                {
                                    ((System.Windows.Controls.TextBlock)cc.Content).Text = text;
                                }
                                else
                                {
                                    cc.Content = text;
                                }
                            }
                        }
                    }

                    // If Element Items > Get Items List
                    if (element is ItemsControl)
                    {
                        foreach (var propItem in ((ItemsControl)element).Items)
                        {
                            if (propItem is PropertyItem)
                            {
                                Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem item = (Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem)propItem;

                                // Because the translated text overwrites DisplayName, a second
                                // walk over the same grid builds its key from the already
                                // translated name and usually finds no entry, leaving the text as
                                // it is.
                                text = Translate.GetString(String.Format("SettingsProp{0}Content", item.DisplayName));
                                if ((text != null) && (text != ""))
                                {
                                    item.DisplayName = text;
                                }
                            }
                        }
                    }
                }

                //Get next level
                if (VisualTreeHelper.GetChildrenCount(uiContainer) > 0)
                {
                    // A named element becomes the parent name for its subtree, while an unnamed
                    // one passes its inherited name through. For example, a button "Save" under an
                    // unnamed panel inside "Toolbar" is looked up with the parent "Toolbar".
                    if (elementName != "")
                    {
                        GetControlsList(uiContainer, level + 1, elementName);
                    }
                    else
                    {
                        GetControlsList(uiContainer, level + 1, parentName);
                    }
                }
            }
        }



        /// <summary>
        /// Gets the tooltip.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <returns>String.</returns>
        private static string GetTooltip(string name, string parentName)
        {
            // For "Save" under "Toolbar", the key "SaveTooltip" is tried first and
            // "Toolbar.SaveTooltip" second.
            string text = Translate.GetString(name + "Tooltip");

            if ((text != null) && (text != ""))
            {
                return text;
            }

            // At the root level parentName is empty, so this fallback key starts with a dot, as in
            // ".SaveTooltip".
            text = Translate.GetString(String.Format("{0}.{1}Tooltip", parentName, name));

            return text;
        }


        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <returns>String.</returns>
        private static string GetContent(string name, string parentName)
        {
            // This follows the same two-step order as GetTooltip: "SaveContent" is tried first,
            // then "Toolbar.SaveContent". A null or empty result from both lookups leaves the
            // element's text unchanged.
            string text = Translate.GetString(name + "Content");

            if ((text != null) && (text != ""))
            {
                return text;
            }

            text = Translate.GetString(String.Format("{0}.{1}Content", parentName, name));

            return text;
        }
    }
}
