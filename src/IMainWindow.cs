namespace GARVETOR
{
    internal interface IMainWindow
    {
        void InitializeComponent();
    }
}
