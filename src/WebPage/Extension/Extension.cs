namespace WebPage.Extension
{
}
