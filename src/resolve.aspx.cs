/*
 * Resolves a shared link into a session and forwards to the link's stored page. Page_Load reads
 * companyid and linkid from the query string, pulls the encrypted teid and tdid values out of the
 * raw query, and decrypts both with decodeid, using the link id as the key. It then opens the
 * company database, loads tenant details, and asks getexpirystatus for the link's URL, its user
 * and whether the link has expired. If the link has not expired and that user belongs to the
 * decoded tenant, the ids go into Session and the request is transferred to the URL; otherwise a
 * heading is written and the response ends. disposepage and Page_Unload release the user and the
 * database.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using Fendetec.Util;
using Fendetec.Security;
using Fendetec;

using System.Security;
using System.Security.Cryptography;
using System.Data.OleDb;
using System.Xml.XPath;

public class resolve : System.Web.UI.Page
{
    /// <summary>
    /// Opened in Page_Load and used by getexpirystatus; the user object borrows it through
    /// obj_user.db.
    /// </summary>
    private karomidb obj_db;
    private user obj_user;
    private string getinstalleddir()
    {
        return glbfunctions.karomienterprisedirectory();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        String str_companyid;
        
        String str_linkid;
        String str_tenantid_enc = "", str_tenantdbid_enc = "";
        String str_tenantid = "", str_tenantdbid = "";
        String linkexpiredmessage = string.Empty;

        str_companyid = Request.QueryString["companyid"].ToString();

        str_linkid = Request.QueryString["linkid"].ToString();

        // The raw query is scanned because Request.QueryString would turn '+' into a space and
        // break the Base64 text; Uri.UnescapeDataString keeps '+'. For "?companyid=A&teid=x%2By",
        // the parts are "?companyid=A" and "teid=x%2By".
        String[] str_querystr = Request.Url.Query.Split(new char[] { '&' });

        foreach (string key in str_querystr)
        {
            // Splitting into at most two parts keeps any later '=' in the value, so Base64 padding
            // such as "ab==" stays whole.
            String[] key_value = key.Split(new char[] { '=' }, 2);
            if (key_value.Length > 1)
            {
                string key_name = key_value[0].Trim(new char[] { ' ', '?' });
                string key_val = key_value[1].Trim();
                if (key_name == "teid")
                {
                    str_tenantid_enc = Uri.UnescapeDataString(key_val);
                }
                else if (key_name == "tdid")
                {
                    str_tenantdbid_enc = Uri.UnescapeDataString(key_val);
                }
            }
        }
        //To get the Tenanatid
        decodeid(str_tenantid_enc, str_linkid, out str_tenantid);
        //To get the tenantdbid
        decodeid(str_tenantdbid_enc, str_linkid, out str_tenantdbid);
        // The connection must be open before loadtenantdetails and getexpirystatus run their
        // queries.
        obj_db = new karomidb(str_companyid, getinstalleddir());
        obj_db.open(obj_db.sessionconn, obj_db.dbtype);
        obj_db.loadtenantdetails(str_tenantid);        
        String str_url;
        string str_user_kid;
        // A return of true means expired, so false lets the link through.
        bool validate_link = getexpirystatus(str_linkid, out str_url, out str_user_kid);
        
        obj_user = new user();
        obj_user.db = obj_db;
        obj_user.loaduser(str_user_kid);
        // The user stored on the link must belong to the tenant decoded from teid.
        if (validate_link == false && obj_user.tenantid == str_tenantid)
        {
            Session["user_kid"] = str_user_kid;
            Session["companyid"] = str_companyid;
            Session["tenantid"] = str_tenantid;
            Session["tenantdbid"] = str_tenantdbid;
            // Session is filled first so that the transferred page can read the user, company,
            // tenant and tenant database ids.
            Server.Transfer(str_url);
        }
        else
        {
            Response.Write("<h1>" + linkexpiredmessage + "</h1>");
            Response.End();
        }
        disposepage();
        Response.End();
    }

    private void disposepage()
    {
        // The user is disposed before the database it holds. Setting both fields to null makes a
        // second cleanup pass a no-op.
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_user = null;
        obj_db = null;
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        if (obj_user != null)
        {
            obj_user.Dispose();
        }
        if (obj_db != null)
        {
            obj_db.close();
            obj_db.Dispose();
        }
        obj_db = null;
        obj_user = null;
    }

    /// <summary>
    /// Base64-decodes the input, then decrypts it with TripleDES in ECB mode with PKCS7 padding,
    /// using the MD5 hash of the UTF-8 key as the key. Returns 0 on success. On any error it logs,
    /// returns -1 and leaves str_value empty.
    /// </summary>
    public int decodeid(string str_encstring, string str_key, out string str_value)
    {
        str_value = "";
        int ret_status = -1;
        String str_lockkey = "";
        MD5CryptoServiceProvider hashmd5 = null;
        TripleDESCryptoServiceProvider tdesalgo = null;
        try
        {
            str_lockkey = str_key;
            byte[] encbuff;
            byte[] decbuff;
            System.Text.UTF8Encoding utf8enc = new System.Text.UTF8Encoding();
            hashmd5 = new MD5CryptoServiceProvider();
            // MD5 gives 16 bytes, a length TripleDES accepts as a key.
            byte[] keydata = hashmd5.ComputeHash(utf8enc.GetBytes(str_lockkey));

            tdesalgo = new TripleDESCryptoServiceProvider();
            tdesalgo.Key = keydata;
            tdesalgo.Mode = CipherMode.ECB;
            tdesalgo.Padding = PaddingMode.PKCS7;
            encbuff = Convert.FromBase64String(str_encstring);
            decbuff = tdesalgo.CreateDecryptor().TransformFinalBlock(encbuff, 0, encbuff.Length);
            str_value = utf8enc.GetString(decbuff);
            ret_status = 0;
        }
        catch (Exception ex)
        {
            errorlogger.logerror(ex);
        }
        finally
        {
            tdesalgo.Clear();
            hashmd5.Clear();
        }
        return ret_status;
    }

    /// <summary>
    /// Reads the link's creation date, URL and user from artwork_sharelink. Returns true when the
    /// link's age in hours is greater than the user's allowed days times 24.
    /// </summary>
    public bool getexpirystatus(String str_linkid, out string str_linkurl, out string str_user_kid)
    {
        String str_sql = "";
        str_linkurl = "";
        str_user_kid = "";
        DataSet ds_linkotution = null;
        int hours = 0;

        string Created_date = string.Empty;
        string int_linkvalidate = string.Empty;
        int str_linkvalidateinhrs = 0;
        string page_eventid = string.Empty;
        bool validate = false;
        
        // Single quotes are doubled so the link id stays inside the SQL string literal.
        str_sql = "select createddate,link_url,link_userid from " + obj_db.datadb + "artwork_sharelink " + obj_db.nolock + " where link_id='" + (str_linkid ?? "").Replace("'", "''") + "'";
        obj_db.GetDataSet(str_sql, out ds_linkotution);
        int rowcount = ds_linkotution.Tables[0].Rows.Count;
        if (ds_linkotution.Tables[0].Rows.Count > 0)
        {
            // If several rows match, the values from the last row are kept.
            for (int i = 0; i < ds_linkotution.Tables[0].Rows.Count; i++)
            {
                Created_date = ds_linkotution.Tables[0].Rows[i]["createddate"].ToString();
                str_linkurl = ds_linkotution.Tables[0].Rows[i]["link_url"].ToString();
                str_user_kid = ds_linkotution.Tables[0].Rows[i]["link_userid"].ToString();
            }
        }

        // With no matching row Created_date stays empty, and Convert.ToDateTime throws a
        // FormatException.
        DateTime curr_date = Convert.ToDateTime(Created_date);
        DateTime today_date = System.DateTime.Now;

        TimeSpan diff = today_date - curr_date;
        double diff_day = diff.TotalDays;
        double res = diff.TotalMilliseconds;
        // Convert.ToInt32 rounds to the nearest whole hour, for example 47.6 hours becomes 48.
        hours = Convert.ToInt32(diff.TotalHours);

        // To Check the URL is validate or Not

        str_sql = "select link_valid from " + obj_db.datadb + "artwork_usersetting " + obj_db.nolock + " where userkid='" + (str_user_kid ?? "").Replace("'", "''") + "'";
        obj_db.GetSingleValue(str_sql, 0, ref int_linkvalidate);
        Int32.TryParse(int_linkvalidate, out str_linkvalidateinhrs);
        // link_valid holds days. For a value of 2 the limit is 48 hours, so a link 49 hours old is
        // expired. A value that does not parse gives a limit of 0.
        str_linkvalidateinhrs = str_linkvalidateinhrs * 24;
        if (hours > str_linkvalidateinhrs)
        {
            validate = true;
        }
        return validate;
    } 
}
