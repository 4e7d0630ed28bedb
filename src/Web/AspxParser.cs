/*
 * Strips ASP.NET markup files down to their content placeholders and reads placeholder children
 * from a loaded master page. ClearContentHolders finds placeholder tags with a regular expression
 * and writes a copy of the file with everything between each opening and closing placeholder tag
 * removed. ParseMaster loads the master as a control and copies the non-blank children of each
 * placeholder into the template's staged controls, keyed by the placeholder ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Web
{
    internal class AspxParser
    {
        private FileInfo file;
        /// <summary>
        /// Captures an optional leading slash as endTag, the tag name (which may contain colons),
        /// attributes with double-quoted, single-quoted or bare values, and a trailing slash as
        /// completeTag for self-closing tags.
        /// </summary>
        private string regexPattern = "<(?<endTag>/)?(?<tagname>\\w[\\w:]*)((\\s+(?<attName>\\w+)(\\s*=\\s*(?:\"(?<attVal>[^\"]*)\"|'(?<attVal>[^']*)'|(?<attVal>[^'\">\\s]+)))?)+\\s*|\\s*)(?<completeTag>/)?>";

        public AspxParser(FileInfo file)
        {
            this.file = file;
        }

      

        /// <summary>
        /// save to file without contents
        /// </summary>
        /// <param name="newFile"></param>
        public void ClearContentHolders(string newFile)
        {
            string fileContent;
            using (StreamReader reader = new StreamReader(file.FullName))
            {
                fileContent = reader.ReadToEnd();
            }

            using (StreamWriter writer = new StreamWriter(newFile))
            {
                Regex tagRegex = new Regex(regexPattern, RegexOptions.IgnoreCase);
                MatchCollection matches = tagRegex.Matches(fileContent);

                ArrayList outputMatches = new ArrayList();

                foreach (Match match in matches)
                {
                    // Only opening tags that are not self-closing are matched here, so a
                    // self-closing placeholder has no inner content and is left as ordinary text.
                    if (match.Groups["endTag"].Value != "/" && 
                        match.Groups["tagname"].Value.ToLower() == "asp:contentplaceholder" && 
                        match.Groups["completeTag"].Value != "/")
                    {
                        // Start and end offsets of the tag are stored as a pair, so an opening tag
                        // followed by its closing tag adds four offsets.
                        outputMatches.Add(match.Index);
                        outputMatches.Add(match.Index + match.Value.Length);
                    }
                    else if (match.Groups["endTag"].Value == "/" && 
                        match.Groups["tagname"].Value.ToLower() == "asp:contentplaceholder")
                    {
                        outputMatches.Add(match.Index);
                        outputMatches.Add(match.Index + match.Value.Length);

                    }
                }

                StringBuilder sbCleanContent = new StringBuilder();

                if (outputMatches.Count > 0)
                {
                    // Offsets are read in groups of four: open start, open end, close start, close
                    // end. For "A<p>B</p>C" the output is "A<p></p>C".
                    sbCleanContent.Append(fileContent.Substring(0, (int)outputMatches[0]));
                    for (int i = 0; i < outputMatches.Count; i += 4)
                    {
                        sbCleanContent.Append(fileContent.Substring((int)outputMatches[i], (int)outputMatches[i + 1] - (int)outputMatches[i]));
                        sbCleanContent.Append(fileContent.Substring((int)outputMatches[i + 2], (int)outputMatches[i + 3] - (int)outputMatches[i + 2]));
                        // Text after a closing tag runs to the next opening tag, or to the end of
                        // the file after the last group.
                        if (i + 4 < outputMatches.Count)
                        {
                            sbCleanContent.Append(fileContent.Substring((int)outputMatches[i + 3], (int)outputMatches[i + 4] - (int)outputMatches[i + 3]));
                        }
                        else
                        {
                            sbCleanContent.Append(fileContent.Substring((int)outputMatches[i + 3], fileContent.Length - (int)outputMatches[i + 3]));
                        }
                    }
                }
                else
                {
                    // With no placeholders the file is copied unchanged.
                    sbCleanContent.Append(fileContent);
                }

                writer.Write(sbCleanContent.ToString());
            }
        }

        
        public void ParseMaster(IPageTemplate template, System.Web.UI.Page page, string masterPath)
        {
            System.Web.UI.Control masterControl = page.LoadControl(masterPath);
            IList<System.Web.UI.Control> holders = ControlHelper.GetChildControls(masterControl, typeof(ContentPlaceHolder));

            foreach (System.Web.UI.Control cph in holders)
            {
                foreach (System.Web.UI.Control childControl in cph.Controls)
                {
                    if (childControl is LiteralControl)
                    {
                        string text = ((LiteralControl)childControl).Text;
                        // Literals holding only whitespace are skipped so that formatting between
                        // tags is not staged as controls.
                        if (String.IsNullOrEmpty(text.Trim()))
                        {
                            continue;
                        }
                    }

                    template.Staged.AddControl(cph.ID, childControl);
                }
            }
        }
    }
}
