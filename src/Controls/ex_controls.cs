namespace Alnovo.Controls
{
}
