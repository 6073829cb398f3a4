/*
 * Compares two script files with my.utils.Diff, sets ResultType and writes a side-by-side HTML
 * report named "<object>.html". Existence is checked first. After that, non-blank lines found only
 * in file1 give CanUpdate, and any non-blank line found only in file2 gives Confliction, which
 * ends the scan. The report lists file2's lines with numbers and slots file1-only lines in
 * between. The builder is never cleared, so Compare should run once per instance.
 */
using System;

namespace SqlUpdate
{
  public class ScriptDiff
  {
    private string file1;
    private string file2;
    private string textA = "";
    private string textB = "";

    /// <summary>
    /// The base name of the report file; App opens "&lt;name&gt;.html" from the current directory.
    /// </summary>
    public string m_ScriptObject = "";

    private System.Text.StringBuilder sb = new System.Text.StringBuilder();

    //by default, we should keep them the same.
    public DiffResult ResultType = DiffResult.Same;
    public ScriptDiff(string f1, string f2, string scriptobject)
    {
      file1 = f1;
      file2 = f2;

      m_ScriptObject = scriptobject;    
    }

    /// <summary>
    /// Writes one table row: a 1-based line number, or a blank when nr is -1, then the text,
    /// classed "d" or "i" to use the colours defined in HtmlHead.
    /// </summary>
    void WriteLine(int nr, string typ, string aText, System.Text.StringBuilder sb)
    {
      sb.Append("<tr><td>"); 
      if (nr >= 0) 
        sb.Append((nr + 1).ToString()); 
      else 
        sb.Append("&nbsp;");      
      
          sb.Append("<td><span xstyle='width:100%'"); 
          if (typ!=null) 
            sb.Append(" class=\"" + typ + "\"" );

          // Replace characters that will be interpreted as HTML code
          // space -> &nbsp; (just as necessary; do not waste space)
         
          aText = System.Web.HttpUtility.HtmlEncode(aText);
          // Lines were split on "\n" only, so the "\r" is dropped. Spaces become &nbsp; after
          // encoding so indentation survives.
          aText = aText.Replace("\r", "").Replace(" ", "&nbsp;");
          sb.Append(">" + aText + "</span></td></tr>\n"); 
    }

    /// <summary>
    /// The report heading shows file1 in the "d" style and file2 in the "i" style, matching how
    /// their lines are coloured below.
    /// </summary>
    public void HtmlHead()
		{
      sb.Append("\r\n\t\t\t\t<html>\r\n\t\t\t\t<head>\r\n\t\t\t\t\t<title>SqlDiff v0.3</title>\r\n\t\t\t\t\t<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\r\n\t\t\t\t\t<meta name=\"vs_targetSchema\" content=\"http://schemas.microsoft.com/intellisense/ie5\">\r\n\r\n\t\t\t\t<style>\r\n\t\t\t\tBODY, TD, INPUT, TEXTAREA, SELECT \r\n\t\t\t\t{FONT-FAMILY: Arial,Verdana; FONT-SIZE: 9pt; COLOR: black; }\r\n\t\t\t\tBODY {margin:4px;}\r\n\t\t\t\tTABLE {EMPTY-CELLS: show;  BORDER-COLLAPSE:collapse;}\r\n\r\n\t\t\t\tTD {padding-right:2px; FONT-FAMILY: Monospace}\r\n\t\t\t\t.i {COLOR:black; BACKGROUND-COLOR:#80FF80}\r\n\t\t\t\t.d {COLOR:black; BACKGROUND-COLOR:#FF8080}\r\n\t\t\t\t\t</style>\r\n\t\t\t\t</head>\r\n\t\t\t\t<body>\r\n\t\t\t\t\t<h3 style=\"padding-top:8px;padding-left:40px\">diff: \r\n\t\t\t");

      //file1
      sb.Append("<span xstyle='width:100%' class=\"d\">");
      sb.Append(file1);
      sb.Append("</span>");
      sb.Append("<br>");
      sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");

			//file2
			sb.Append("<span xstyle='width:100%' class=\"i\">");
      sb.Append(file2);
      sb.Append("</span>");
      sb.Append("</h3>");

    }

    public void HtmlFoot()
		{
      sb.Append("</body>");
      sb.Append("</html>");
    }

    public void Compare()
    {
      // With no file or only one file, no diff runs and no report is written.
      if (!System.IO.File.Exists(file1) && !System.IO.File.Exists(file2))
        ResultType = DiffResult.NoScriptExited;
      else if (!System.IO.File.Exists(file1) && System.IO.File.Exists(file2))
        ResultType = DiffResult.DevelopmentNotExisted;
      else if (System.IO.File.Exists(file1) && !System.IO.File.Exists(file2))
        ResultType = DiffResult.ProductionNotExisted;
      else
      {
        System.IO.StreamReader sr = System.IO.File.OpenText(file1);
        textA = sr.ReadToEnd();
        sr.Close();

        sr = System.IO.File.OpenText(file2);
        textB = sr.ReadToEnd();
        sr.Close();

        // Each item gives a start line and a count of deleted lines in textA and of inserted lines
        // in textB.
        my.utils.Diff.Item[] diffs = my.utils.Diff.DiffText(textA, textB, true, true, true);

        HtmlHead();
        sb.Append("<table>");
        string[] aLines = textA.Split('\n');
        string[] bLines = textB.Split('\n');

        // Changes that are blank lines only are ignored. For example, a file1-only "GO" line gives
        // CanUpdate, and a later file2-only "SET NOCOUNT ON" raises it to Confliction and stops
        // the loop. Confliction is never lowered back to CanUpdate, and no differences leave Same.
        for (int i = 0; i < diffs.Length; i++)
        {
          my.utils.Diff.Item it = diffs[i];
          if (it.deletedA>0)
            for(int iA = 0; iA < it.deletedA; iA++)
              if (aLines[it.StartA + iA].Trim() != string.Empty)
              {
                ResultType = DiffResult.CanUpdate;
                break;
              }
          if (it.insertedB>0)
            for(int iB = 0; iB < it.insertedB; iB++)
              if (bLines[it.StartB + iB].Trim() != string.Empty)
              {
                ResultType = DiffResult.Confliction;
                break;
              }
          if (ResultType == DiffResult.Confliction) {break;}
        }

        // The report lists file2's lines in order, with numbers. file1-only lines are slotted in
        // before each change without numbers. nB walks file2.
        int nB = 0;
        for (int i = 0; i < diffs.Length; i++)
        {
          my.utils.Diff.Item it = diffs[i];
          // Unchanged file2 lines before this change are copied without a class. The bound on
          // bLines.Length keeps the index in range.
          for (; nB < it.StartB && nB < bLines.Length; nB++)
            WriteLine(nB, null, bLines[nB], sb);
          // file1-only lines carry no number. Blank ones are written as a single space, which
          // WriteLine turns into &nbsp;.
          for(int iA = 0; iA < it.deletedA; iA++)
            if (aLines[it.StartA + iA].Trim() == string.Empty)
              WriteLine(-1, "d", " ", sb);
            else
              WriteLine(-1, "d", aLines[it.StartA + iA], sb);
            
          for(; nB < it.StartB + it.insertedB; nB++)
            if (bLines[nB].Trim() == string.Empty)
              WriteLine(nB, "i", " ", sb);
            else
              WriteLine(nB, "i", bLines[nB], sb);          
        }
        // Writes the unchanged file2 lines after the last change.
        for (; nB < bLines.Length; nB++)
          WriteLine(nB, null, bLines[nB], sb);
        
        sb.Append("</table>");
        HtmlFoot();

        // Create a new file     
        if (System.IO.File.Exists(m_ScriptObject + ".html"))
          System.IO.File.Delete(m_ScriptObject + ".html");
        System.IO.StreamWriter htmlFile =new System.IO.StreamWriter(m_ScriptObject + ".html", false);
      
        htmlFile.Write(sb.ToString());
        htmlFile.Close();
      }
    }

    /// <summary>
    /// Returns the name of the file's parent folder. For "&lt;dir&gt;\PRODSRV\db_x.sql" this is
    /// "PRODSRV", the server folder that DBScript writes into.
    /// </summary>
    public string GetServer(string file)
    {
      string dir = System.IO.Path.GetDirectoryName(file);
      return dir.Substring(dir.LastIndexOf("\\") +1);
    }
  }
}
