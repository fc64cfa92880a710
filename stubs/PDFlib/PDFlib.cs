// The PDFlib stand-in: a stand-in for PDFlib's .NET binding (PDFlib_dotnet), a licensed library that can't be had here;
// not product code. It holds the members that ICPython.aspx.cs calls. It knows no licence key: the option
// "license=<key>" is refused with PDFlibException, and so is every call on an object that holds no valid licence, as the
// library refuses to work for a key it does not know. Options other than the licence (errorpolicy, …) are kept.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PDFlib_dotnet
{
    /// <summary>An error of PDFlib: its number, the function that raised it and its text.</summary>
    public class PDFlibException : Exception
    {
        private readonly int int_errnum;
        private readonly string str_apiname;

        public PDFlibException(int errnum, string apiname, string errmsg) : base(errmsg)
        {
            int_errnum = errnum;
            str_apiname = apiname;
        }

        public int errnum { get { return int_errnum; } }
        public string apiname { get { return str_apiname; } }
        public string errmsg { get { return Message; } }
    }

    /// <summary>A PDFlib object: one PDF document being written.</summary>
    public class PDFlib : IDisposable
    {
        private const int LICENSE_INVALID = 1028;
        private const int NOT_LICENSED = 1029;
        private readonly Dictionary<string, string> obj_options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string str_errmsg = "";

        /// <summary>
        /// Sets options, "key=value key={value …}". A licence key is checked here: this stand-in knows none, so
        /// "license=…" throws PDFlibException.
        /// </summary>
        public string option
        {
            set
            {
                foreach (Match obj_match in Regex.Matches(value ?? "", @"(\w+)\s*=\s*(\{[^}]*\}|\S+)"))
                {
                    string str_key = obj_match.Groups[1].Value;
                    string str_value = obj_match.Groups[2].Value.Trim('{', '}');
                    if (str_key.Equals("license", StringComparison.OrdinalIgnoreCase) || str_key.Equals("licensefile", StringComparison.OrdinalIgnoreCase))
                    {
                        throw error(LICENSE_INVALID, "set_option", "License key '" + str_value + "' is not valid");
                    }
                    obj_options[str_key] = str_value;
                }
            }
        }

        /// <summary>The text of the last error.</summary>
        public string errmsg { get { return str_errmsg; } }

        public byte[] buffer { get { throw refuse("get_buffer"); } }

        public int begin_document(string filename, string optlist) { throw refuse("begin_document"); }
        public void end_document(string optlist) { throw refuse("end_document"); }
        public void begin_page_ext(double width, double height, string optlist) { throw refuse("begin_page_ext"); }
        public void end_page_ext(string optlist) { throw refuse("end_page_ext"); }
        public int begin_template_ext(double width, double height, string optlist) { throw refuse("begin_template_ext"); }
        public void end_template_ext(double width, double height) { throw refuse("end_template_ext"); }
        public int load_font(string fontname, string encoding, string optlist) { throw refuse("load_font"); }
        public int load_image(string imagetype, string filename, string optlist) { throw refuse("load_image"); }
        public void fit_image(int image, double x, double y, string optlist) { throw refuse("fit_image"); }
        public void fit_textline(string text, double x, double y, string optlist) { throw refuse("fit_textline"); }
        public int add_textflow(int textflow, string text, string optlist) { throw refuse("add_textflow"); }
        public string fit_textflow(int textflow, double llx, double lly, double urx, double ury, string optlist) { throw refuse("fit_textflow"); }
        public int add_table_cell(int table, int column, int row, string text, string optlist) { throw refuse("add_table_cell"); }
        public string fit_table(int table, double llx, double lly, double urx, double ury, string optlist) { throw refuse("fit_table"); }
        public double info_matchbox(string boxname, int num, string keyword) { throw refuse("info_matchbox"); }
        public void setlinewidth(double width) { throw refuse("setlinewidth"); }
        public void moveto(double x, double y) { throw refuse("moveto"); }
        public void lineto(double x, double y) { throw refuse("lineto"); }
        public void stroke() { throw refuse("stroke"); }
        public int create_bookmark(string text, string optlist) { throw refuse("create_bookmark"); }
        public int create_action(string type, string optlist) { throw refuse("create_action"); }
        public void create_annotation(double llx, double lly, double urx, double ury, string type, string optlist) { throw refuse("create_annotation"); }
        public void add_nameddest(string name, string optlist) { throw refuse("add_nameddest"); }
        public void create_pvf(string filename, byte[] data, string optlist) { throw refuse("create_pvf"); }
        public int delete_pvf(string filename) { throw refuse("delete_pvf"); }
        public int open_pdi_document(string filename, string optlist) { throw refuse("open_pdi_document"); }
        public double pcos_get_number(int doc, string path) { throw refuse("pcos_get_number"); }
        public double get_option(string keyword, string optlist) { throw refuse("get_option"); }
        public string get_string(int idx, string optlist) { throw refuse("get_string"); }

        public void Dispose()
        {
            obj_options.Clear();
        }

        private PDFlibException refuse(string str_apiname)
        {
            return error(NOT_LICENSED, str_apiname, "PDFlib holds no valid license key: " + str_apiname + " is refused");
        }

        private PDFlibException error(int int_errnum, string str_apiname, string str_message)
        {
            str_errmsg = str_message;
            return new PDFlibException(int_errnum, str_apiname, str_message);
        }
    }
}
