namespace Fendetec.Forms
{
    /// <summary>
    /// The states of a form record (form_data_master.datastatus): a new record is checked in; editing checks it out
    /// to its editor (lastcheckedoutby) and checks it in again as a new version.
    /// </summary>
    public enum datastates
    {
        checkedin = 0,
        checkedout = 1,
        /// <summary>Left checked out by an edit that did not finish.</summary>
        improper = 2
    }
}
