/*
 * Gives the local file tree its parentless root item with an empty name.
 */
namespace fennerix
{
    // ルートは専用クラスを用意
    // 利点:戻るボタンでStorageListからルートに戻った時特別な処理を考えなくていい
    class LocalFileStorageRootItem : LocalFileStorageItem
    {
        public LocalFileStorageRootItem()
        {
        }
    }
}
