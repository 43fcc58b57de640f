/*
 * Maps each language code to the seven texts of the "Join via IP" section, all held in one fixed
 * table. The table's order also sets the order of Codes, so English stays first. TryGet finds a
 * code only by exact, case-sensitive match, so callers pass the form that LanguageCodes.Normalize
 * gives, such as "zh-Hans" and not "zh-hans".
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RenteVik.DirectConnect.Localization;

/// <summary>
/// The texts of the "Join via IP" section in every supported language, by the code that
/// <see cref="LanguageCodes.Normalize"/> gives.
/// </summary>
internal static class Translations
{
    // Heading, address placeholder, password placeholder, button, invalid address, password required, host not found.
    private static readonly (string Code, LocStrings Strings)[] All =
    {
        ("en", new LocStrings("Join via IP", "IP address or host name", "Server password", "Join", "Invalid address", "Password required", "Host not found")),
        ("pl", new LocStrings("Dołącz przez IP", "Adres IP lub nazwa hosta", "Hasło serwera", "Dołącz", "Nieprawidłowy adres", "Wymagane hasło", "Nie znaleziono hosta")),
        ("de", new LocStrings("Über IP beitreten", "IP-Adresse oder Hostname", "Server-Passwort", "Beitreten", "Ungültige Adresse", "Passwort erforderlich", "Host nicht gefunden")),
        ("fr", new LocStrings("Rejoindre par IP", "Adresse IP ou nom d'hôte", "Mot de passe du serveur", "Rejoindre", "Adresse invalide", "Mot de passe requis", "Hôte introuvable")),
        ("es", new LocStrings("Unirse por IP", "Dirección IP o nombre de host", "Contraseña del servidor", "Unirse", "Dirección no válida", "Contraseña obligatoria", "Host no encontrado")),
        ("it", new LocStrings("Unisciti tramite IP", "Indirizzo IP o nome host", "Password del server", "Unisciti", "Indirizzo non valido", "Password obbligatoria", "Host non trovato")),
        ("pt", new LocStrings("Entrar por IP", "Endereço IP ou nome do host", "Senha do servidor", "Entrar", "Endereço inválido", "Senha obrigatória", "Host não encontrado")),
        ("ru", new LocStrings("Вход по IP", "IP-адрес или имя хоста", "Пароль сервера", "Войти", "Неверный адрес", "Нужен пароль", "Хост не найден")),
        ("uk", new LocStrings("Вхід за IP", "IP-адреса або ім'я хоста", "Пароль сервера", "Увійти", "Невірна адреса", "Потрібен пароль", "Хост не знайдено")),
        ("cs", new LocStrings("Připojit přes IP", "IP adresa nebo název hostitele", "Heslo serveru", "Připojit", "Neplatná adresa", "Vyžadováno heslo", "Hostitel nenalezen")),
        ("tr", new LocStrings("IP ile katıl", "IP adresi veya sunucu adı", "Sunucu şifresi", "Katıl", "Geçersiz adres", "Şifre gerekli", "Sunucu bulunamadı")),
        ("ja", new LocStrings("IPで参加", "IPアドレスまたはホスト名", "サーバーのパスワード", "参加", "無効なアドレス", "パスワードが必要です", "ホストが見つかりません")),
        ("ko", new LocStrings("IP로 참가", "IP 주소 또는 호스트 이름", "서버 비밀번호", "참가", "잘못된 주소", "비밀번호가 필요합니다", "호스트를 찾을 수 없음")),
        ("zh-Hans", new LocStrings("通过 IP 加入", "IP 地址或主机名", "服务器密码", "加入", "地址无效", "需要密码", "找不到主机")),
        ("zh-Hant", new LocStrings("透過 IP 加入", "IP 位址或主機名稱", "伺服器密碼", "加入", "位址無效", "需要密碼", "找不到主機")),
    };

    /// <summary>The codes that have texts, English first.</summary>
    public static readonly string[] Codes = All.Select(t => t.Code).ToArray();

    /// <summary>
    /// Returns true with the matching texts when the code is in the table. For example, "de" gives
    /// the German texts, while "DE" or "xx" give false, because the == test on strings is ordinal
    /// and case-sensitive.
    /// </summary>
    public static bool TryGet(string code, [MaybeNullWhen(false)] out LocStrings strings)
    {
        // When nothing matches, FirstOrDefault on this array of value tuples gives the default
        // pair, whose Strings is null, instead of throwing. The null test on the next line turns
        // that into false.
        strings = All.FirstOrDefault(t => t.Code == code).Strings;
        return strings != null;
    }
}
