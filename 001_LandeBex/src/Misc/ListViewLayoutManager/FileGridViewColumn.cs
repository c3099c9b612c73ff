namespace LandeBex.Misc.ListViewLayoutManager {
}
