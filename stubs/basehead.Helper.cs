// Stand-in for basehead.Helper, the maker's own helper library, which can't be had here.
// src/WinApi.cs imports the namespace but calls none of its members, so the namespace alone is
// declared.
namespace basehead.Helper
{
}
