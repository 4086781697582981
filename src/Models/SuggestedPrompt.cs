/*
 * Supplies the suggested-prompt menu as immutable records that pair display text with an IsOther
 * flag. Defaults holds the English list, and ForLanguage picks a translated list by exact,
 * case-sensitive match on the code, so "DE" or "de-DE" fall back to Defaults. Every list has the
 * same order: four fixed intents, then a last entry flagged IsOther. A recognized code gets a
 * newly built array on each call, while the fallback returns the shared Defaults array itself, so
 * a change to that array is seen by every later fallback call.
 */
namespace ZendeRia.Models;

/// <summary>
/// One entry of the inline suggested-prompt menu shown below the greeting.
/// </summary>
public sealed record SuggestedPrompt(string Text, bool IsOther = false)
{
    /// <summary>
    /// Being static readonly, the reference cannot be replaced, but its elements can still be
    /// assigned. It is also the list returned for null, empty and unrecognized codes. As record
    /// instances, two entries with equal Text and IsOther compare equal, so an entry can be looked
    /// up by value across calls even when ForLanguage has built a fresh array. The IsOther entry
    /// sits at index 4 here and in every translated list, so position alone identifies it.
    /// </summary>
    public static readonly SuggestedPrompt[] Defaults =
    {
        new("Deleted files and folders"),
        new("Lost files"),
        new("Lost Partition"),
        new("Unable to access the partition or drive"),
        new("Other…", IsOther: true),
    };

    /// <summary>
    /// Per-language menu entries: the same 5 intents translated into the supported
    /// languages. Unknown/null lang falls back to the EN <see cref="Defaults"/> list.
    /// </summary>
    public static SuggestedPrompt[] ForLanguage(string? langCode) => langCode switch
    {
        "de" => new SuggestedPrompt[]
        {
            new("Gelöschte Dateien und Ordner"),
            new("Verlorene Dateien"),
            new("Verlorene Partition"),
            new("Zugriff auf Partition oder Laufwerk nicht möglich"),
            new("Sonstiges…", IsOther: true),
        },
        "fr" => new SuggestedPrompt[]
        {
            new("Fichiers et dossiers supprimés"),
            new("Fichiers perdus"),
            new("Partition perdue"),
            new("Impossible d'accéder à la partition ou au lecteur"),
            new("Autre…", IsOther: true),
        },
        "es" => new SuggestedPrompt[]
        {
            new("Archivos y carpetas eliminados"),
            new("Archivos perdidos"),
            new("Partición perdida"),
            new("No se puede acceder a la partición o unidad"),
            new("Otro…", IsOther: true),
        },
        "pt" => new SuggestedPrompt[]
        {
            new("Arquivos e pastas excluídos"),
            new("Arquivos perdidos"),
            new("Partição perdida"),
            new("Não é possível acessar a partição ou unidade"),
            new("Outro…", IsOther: true),
        },
        "it" => new SuggestedPrompt[]
        {
            new("File e cartelle eliminati"),
            new("File persi"),
            new("Partizione persa"),
            new("Impossibile accedere alla partizione o all'unità"),
            new("Altro…", IsOther: true),
        },
        "ja" => new SuggestedPrompt[]
        {
            new("削除されたファイルとフォルダー"),
            new("失われたファイル"),
            new("失われたパーティション"),
            new("パーティションまたはドライブにアクセスできない"),
            new("その他…", IsOther: true),
        },
        "ko" => new SuggestedPrompt[]
        {
            new("삭제된 파일 및 폴더"),
            new("손실된 파일"),
            new("손실된 파티션"),
            new("파티션 또는 드라이브에 접근할 수 없음"),
            new("기타…", IsOther: true),
        },
        "zh" => new SuggestedPrompt[]
        {
            new("已删除的文件和文件夹"),
            new("丢失的文件"),
            new("丢失的分区"),
            new("无法访问分区或驱动器"),
            new("其他…", IsOther: true),
        },
        "ru" => new SuggestedPrompt[]
        {
            new("Удалённые файлы и папки"),
            new("Потерянные файлы"),
            new("Потерянный раздел"),
            new("Нет доступа к разделу или диску"),
            new("Другое…", IsOther: true),
        },
        "nl" => new SuggestedPrompt[]
        {
            new("Verwijderde bestanden en mappen"),
            new("Verloren bestanden"),
            new("Verloren partitie"),
            new("Geen toegang tot partitie of schijf"),
            new("Overig…", IsOther: true),
        },
        "tr" => new SuggestedPrompt[]
        {
            new("Silinen dosya ve klasörler"),
            new("Kayıp dosyalar"),
            new("Kayıp bölüm"),
            new("Bölüme veya sürücüye erişilemiyor"),
            new("Diğer…", IsOther: true),
        },
        "ar" => new SuggestedPrompt[]
        {
            new("الملفات والمجلدات المحذوفة"),
            new("الملفات المفقودة"),
            new("القسم المفقود"),
            new("تعذّر الوصول إلى القسم أو محرك الأقراص"),
            new("أخرى…", IsOther: true),
        },
        "pl" => new SuggestedPrompt[]
        {
            new("Usunięte pliki i foldery"),
            new("Utracone pliki"),
            new("Utracona partycja"),
            new("Brak dostępu do partycji lub dysku"),
            new("Inne…", IsOther: true),
        },
        _ => Defaults,
    };
}
