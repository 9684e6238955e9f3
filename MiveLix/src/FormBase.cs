namespace MiveLix
{
    /// <summary>
    /// A child window that MainFormBase.OurOpenMDIForm opens. A derived form sets FormMustClose
    /// during Show when it cannot stay open.
    /// </summary>
    public class FormBase : Form
    {
        public bool FormMustClose { get; protected set; }
    }
}
