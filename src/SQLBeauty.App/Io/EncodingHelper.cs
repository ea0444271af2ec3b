/*
 * Detects how a byte array of text is encoded, decodes it, and writes text back in a chosen
 * encoding. Detection takes a BOM first, then strict UTF-8, then chooses between Shift_JIS (932)
 * and EUC-JP (20932) by strict decoding and a score of Japanese characters, with the settings
 * value breaking ties. The two ReadAllText overloads and DecodeForEditing feed file bytes through
 * Detect and strip a matching preamble. On the write side, text is encoded either strictly, where
 * an unencodable character throws, or with '?' replacement. WriteBytes then puts preamble and body
 * into a temporary file that replaces the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SQLBeauty.App.Io
{
    public static class EncodingHelper
    {
        /// <summary>BOM 付き UTF-8 のプリアンブル</summary>
        private static readonly byte[] BomUtf8 = new byte[] { 0xEF, 0xBB, 0xBF };

        /// <summary>BOM 付き UTF-16 LE のプリアンブル</summary>
        private static readonly byte[] BomUtf16Le = new byte[] { 0xFF, 0xFE };

        /// <summary>BOM 付き UTF-16 BE のプリアンブル</summary>
        private static readonly byte[] BomUtf16Be = new byte[] { 0xFE, 0xFF };

        /// <summary>
        /// A static constructor runs before the first use of any member, so every GetEncoding(932)
        /// or GetEncoding(20932) below already sees the code-page provider; on runtimes where these
        /// code pages are not built in, those calls would otherwise throw.
        /// </summary>
        static EncodingHelper()
        {
            // Mono などコードページ 20932 (EUC-JP) を持たない環境向けに、プロバイダを一度だけ登録する。
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// バイト列をどの文字コードとして解釈すべきかを判定する。
        /// BOM があればそれを最優先し、なければ UTF-8 として
        /// 厳密にデコードできるかを試し、ダメなら
        /// EUC-JP または Shift_JIS を使う。
        /// 戻り値の <see cref="Encoding"/> は BOM の有無を保持しています
        /// （UTF-8 BOM なしの場合はプリアンブルを持たない）。
        /// </summary>
        public static Encoding Detect(byte[] bytes, Settings.DefaultEncodingKind fallback)
        {
            // The lossy flag is discarded, so callers of this overload cannot tell that the
            // Japanese decision fell back to an encoding that replaces characters.
            bool lossy;
            return Detect(bytes, fallback, out lossy);
        }

        /// <summary>
        /// <see cref="Detect(byte[],Settings.DefaultEncodingKind)"/> と同じだが、
        /// Shift_JIS でも EUC-JP でも厳密にデコードできず、文字の置き換えが
        /// 起きる場合に <paramref name="lossy"/> を true にする。
        /// </summary>
        public static Encoding Detect(byte[] bytes, Settings.DefaultEncodingKind fallback, out bool lossy)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            // lossy stays false on every BOM and UTF-8 path; only DetectJapanese can set it.
            lossy = false;

            // The three BOM prefixes share no first byte, so their order does not change the
            // result; any of them wins before the content is looked at.
            if (StartsWith(bytes, BomUtf8))
            {
                // Passing true keeps the BOM in the returned encoding's preamble, so a later save
                // through WriteAllText writes it back.
                return new UTF8Encoding(true);
            }
            if (StartsWith(bytes, BomUtf16Le))
            {
                return Encoding.Unicode;
            }
            if (StartsWith(bytes, BomUtf16Be))
            {
                return Encoding.BigEndianUnicode;
            }

            // Reached only without a BOM. Pure ASCII and empty input are valid UTF-8, so they end
            // here; for example an empty array returns UTF8Encoding(false).
            if (IsValidUtf8(bytes))
            {
                return new UTF8Encoding(false);
            }

            // Only bytes containing an invalid UTF-8 sequence reach the Japanese decision.
            return DetectJapanese(bytes, fallback, out lossy);
        }

        /// <summary>
        /// Shift_JIS と EUC-JP のどちらで解釈するかを決める。
        ///
        /// 片方だけで厳密にデコードできればそれを採る。両方で読める場合は
        /// 日本語らしさの点数が高い方を採り、同点なら設定値に従う。
        /// どちらでも読めない場合は設定値に従い、<paramref name="lossy"/> を立てる。
        /// </summary>
        private static Encoding DetectJapanese(byte[] bytes, Settings.DefaultEncodingKind fallback, out bool lossy)
        {
            lossy = false;
            // These are the instances returned to the caller, with default fallbacks; the strict
            // decodes below build separate instances whose fallbacks throw.
            Encoding shiftJis = ToEncoding(Settings.DefaultEncodingKind.ShiftJis);
            Encoding eucJp = ToEncoding(Settings.DefaultEncodingKind.EucJp);

            // Both code pages decode the whole array, so detection makes two full passes plus
            // scoring.
            string shiftJisText = TryDecodeStrict(bytes, 932);
            string eucJpText = TryDecodeStrict(bytes, 20932);

            // A byte sequence valid in exactly one of the two code pages decides the result
            // without scoring or consulting the setting.
            if (shiftJisText != null && eucJpText == null)
            {
                return shiftJis;
            }
            if (eucJpText != null && shiftJisText == null)
            {
                return eucJp;
            }

            // Any fallback other than EucJp, including the UTF-8 kinds, makes Shift_JIS the choice
            // in the tie and failure cases below.
            bool preferEucJp = fallback == Settings.DefaultEncodingKind.EucJp;
            // After the two checks above, a null here means both strict decodes failed.
            if (shiftJisText == null)
            {
                // どちらでも厳密に読めないバイト列 (置き換えが起きる)。
                // lossy を立てて知らせるだけで、保存先の文字コードはここでは決めない。
                lossy = true;
                return preferEucJp ? eucJp : shiftJis;
            }

            // どちらでも厳密に読めるので点数で決める。
            int shiftJisScore = JapaneseScore(shiftJisText);
            int eucJpScore = JapaneseScore(eucJpText);

            // Equal scores include the case where neither reading contains any scored character,
            // both being 0.
            if (shiftJisScore == eucJpScore)
            {
                return preferEucJp ? eucJp : shiftJis;
            }

            return eucJpScore > shiftJisScore ? eucJp : shiftJis;
        }

        /// <summary>
        /// Returns the decoded text, or null when some byte sequence is invalid in that code page;
        /// only DecoderFallbackException is caught, so other errors propagate.
        /// </summary>
        private static string TryDecodeStrict(byte[] bytes, int codePage)
        {
            try
            {
                // The exception fallbacks make invalid input throw instead of decoding to
                // replacement characters, which is what lets null mean "not this encoding".
                return Encoding.GetEncoding(codePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                return null;
            }
        }

        /// <summary>
        /// 解釈が日本語らしく進んでいるかの点数。
        /// かな / 漢字 / 全角記号・英数を加点し、半角カナを減点する。
        /// </summary>
        private static int JapaneseScore(string text)
        {
            // Each character in the ranges 0x3000–0x30FF (CJK symbols, hiragana, katakana),
            // 0x4E00–0x9FFF (CJK ideographs) or 0xFF01–0xFF5E (fullwidth ASCII variants) adds 2.
            // Each halfwidth katakana in 0xFF61–0xFF9F subtracts 1, and everything else, ASCII
            // included, adds nothing.
            int score = 0;
            foreach (char c in text)
            {
                // かな + 漢字 + 全角記号・カナ
                if ((c >= 0x3040 && c <= 0x30FF)
                    || (c >= 0x4E00 && c <= 0x9FFF)
                    || (c >= 0x3000 && c <= 0x303F)
                    || (c >= 0xFF01 && c <= 0xFF5E))
                {
                    score += 2;
                }
                else if (c >= 0xFF61 && c <= 0xFF9F)
                {
                    score -= 1;
                }
            }
            return score;
        }

        /// <summary>
        /// 設定ファイルに保存する <see cref="Settings.DefaultEncodingKind"/> を
        /// 実際の <see cref="Encoding"/> オブジェクトに変換します。
        /// </summary>
        public static Encoding ToEncoding(Settings.DefaultEncodingKind kind)
        {
            // An unknown kind falls back to UTF-8 without BOM, like Utf8NoBom. The Shift_JIS and
            // EUC-JP instances keep their default fallbacks, so strict callers clone them and
            // replace the fallback.
            switch (kind)
            {
                case Settings.DefaultEncodingKind.Utf8WithBom:
                    return new UTF8Encoding(true);
                case Settings.DefaultEncodingKind.Utf8NoBom:
                    return new UTF8Encoding(false);
                case Settings.DefaultEncodingKind.ShiftJis:
                    return Encoding.GetEncoding(932);
                case Settings.DefaultEncodingKind.EucJp:
                    return Encoding.GetEncoding(20932);
                default:
                    return new UTF8Encoding(false);
            }
        }

        /// <summary>
        /// <see cref="Encoding"/> オブジェクトから表示用の文字列を作る。
        /// UTF-8 系は BOM の有無まで区別し、その他は IANA に近いラベルを返す。
        /// </summary>
        public static string DescribeEncoding(Encoding encoding)
        {
            if (encoding == null)
            {
                // A null encoding is labeled rather than rejected, so display code can pass an
                // undetected encoding.
                return "(unknown)";
            }

            // Checked before the code-page switch so UTF-8 can be labeled from its preamble: new
            // UTF8Encoding(true) gives "UTF-8 (BOM)", and new UTF8Encoding(false) gives "UTF-8".
            UTF8Encoding utf8 = encoding as UTF8Encoding;
            if (utf8 != null)
            {
                byte[] preamble = utf8.GetPreamble();
                if (preamble == null || preamble.Length == 0)
                {
                    return "UTF-8";
                }
                return "UTF-8 (BOM)";
            }

            // 一般的な表記に揃える（.NET のデフォルト EncodingName では分かりにくい）。
            switch (encoding.CodePage)
            {
                case 932:
                    return "Shift_JIS";
                case 20932:
                    return "EUC-JP";
                case 1200:
                    return "UTF-16 LE";
                case 1201:
                    return "UTF-16 BE";
                // Only a UTF-8 encoding that is not a UTF8Encoding instance reaches this case, and
                // it is labeled without checking its BOM.
                case 65001:
                    return "UTF-8";
                default:
                    // Any other code page shows the encoding's web name.
                    return encoding.WebName;
            }
        }

        /// <summary>ファイルを読み込み、検出した文字コードでデコードする。BOM は除く。</summary>
        public static string ReadAllText(string path, Settings.DefaultEncodingKind fallback, out Encoding detectedEncoding)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            byte[] bytes = File.ReadAllBytes(path);
            // This overload has no ASCII-only rule, so an ASCII file is reported as UTF-8 without
            // BOM whatever the fallback setting.
            detectedEncoding = Detect(bytes, fallback);
            // The preamble is skipped only if the bytes really begin with it. Example: a 5-byte
            // file with a UTF-8 BOM decodes bytes 3 and 4 only; for encodings with an empty
            // preamble (UTF-8 without BOM, Shift_JIS, EUC-JP) the whole array is decoded.
            int preambleLen = detectedEncoding.GetPreamble()?.Length ?? 0;
            if (preambleLen > 0 && StartsWith(bytes, detectedEncoding.GetPreamble()))
            {
                return detectedEncoding.GetString(bytes, preambleLen, bytes.Length - preambleLen);
            }
            return detectedEncoding.GetString(bytes);
        }

        /// <summary>
        /// エディタへ読み込むときの版。<see cref="DecodeForEditing"/> に委ね、
        /// 置き換えが起きたかを <paramref name="lossy"/> で返す。
        /// </summary>
        public static string ReadAllText(string path, Settings.DefaultEncodingKind defaultKind, out Encoding detectedEncoding, out bool lossy)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // All detection and decoding, including the ASCII-only rule, is left to
            // DecodeForEditing.
            return DecodeForEditing(File.ReadAllBytes(path), defaultKind, out detectedEncoding, out lossy);
        }

        /// <summary>
        /// ASCII だけのときは設定値のコードページで保存するのが従来の挙動。
        /// </summary>
        public static string DecodeForEditing(byte[] bytes, Settings.DefaultEncodingKind defaultKind, out Encoding detectedEncoding, out bool lossy)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            // ASCII だけのファイルは、設定値が Shift_JIS / EUC-JP ならそのコードページとして扱う。
            if (IsAsciiOnly(bytes) && (defaultKind == Settings.DefaultEncodingKind.ShiftJis || defaultKind == Settings.DefaultEncodingKind.EucJp))
            {
                // An empty array also counts as ASCII-only here, so it is labeled with the
                // configured code page instead of UTF-8, and nothing is lossy.
                lossy = false;
                detectedEncoding = ToEncoding(defaultKind);
                return Encoding.ASCII.GetString(bytes);
            }
            // Any other input, or ASCII input with a UTF-8 setting, goes through full detection
            // and passes its lossy flag on.
            detectedEncoding = Detect(bytes, defaultKind, out lossy);
            // Preamble stripping works the same way as in the first ReadAllText overload.
            int preambleLen = detectedEncoding.GetPreamble()?.Length ?? 0;
            if (preambleLen > 0 && StartsWith(bytes, detectedEncoding.GetPreamble()))
            {
                return detectedEncoding.GetString(bytes, preambleLen, bytes.Length - preambleLen);
            }
            return detectedEncoding.GetString(bytes);
        }

        private static bool IsAsciiOnly(byte[] bytes)
        {
            // Returns true for an empty array; the first byte of 0x80 or above makes it false.
            foreach (byte value in bytes)
            {
                if (value >= 0x80)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 厳密に書き込む。指定の文字コードで表せない文字があれば
        /// <see cref="EncoderFallbackException"/> を投げ、ファイルは書き換えない。
        /// 置き換えを許す場合は <c>allowReplace</c> 付きの版を使う。
        /// </summary>
        public static void WriteAllText(string path, string text, Encoding encoding)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // The preamble comes from the encoding, so UTF8Encoding(true) and the UTF-16 encodings
            // write a BOM while UTF-8 without BOM and the code pages write none. Encoding runs
            // before WriteBytes, so an EncoderFallbackException leaves the target untouched and
            // creates no temporary file.
            byte[] preamble = encoding.GetPreamble() ?? new byte[0];
            byte[] body = EncodeStrict(text, encoding);
            WriteBytes(path, preamble, body);
        }

        private static void WriteBytes(string path, byte[] preamble, byte[] body)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // 書き込み途中で落ちると対象ファイルが壊れたままになるため、
            // 一時ファイルに書いて成功してから置き換える。
            string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            // The temporary name adds a GUID to the target path, so each call gets its own file in
            // the target's folder.
            try
            {
                // FileMode.Create with FileShare.None truncates any file of that name and keeps
                // others from reading or writing it while the bytes go in.
                using (FileStream stream = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    if (preamble.Length != 0)
                    {
                        stream.Write(preamble, 0, preamble.Length);
                    }
                    stream.Write(body, 0, body.Length);
                    // Flush(true) forces the bytes to disk before the swap, so whatever replaces
                    // the target is complete.
                    stream.Flush(true);
                }

                // File.Replace needs an existing destination, so a new file is moved into place
                // instead; no backup name is given and metadata merge errors are ignored.
                if (File.Exists(path))
                {
                    File.Replace(tmp, path, null, true);
                }
                else
                {
                    File.Move(tmp, path);
                }
            }
            catch
            {
                // 失敗したファイルを残さない。後始末の失敗で元の例外を隠さない。
                try
                {
                    if (File.Exists(tmp))
                    {
                        File.Delete(tmp);
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                // The bare throw keeps the original exception and stack trace for the caller after
                // cleanup.
                throw;
            }
        }

        /// <summary>
        /// 指定したコードページで表せない文字が含まれているかを
        /// <see cref="EncoderFallbackException"/> で探して返す。
        /// 戻り値は、見つかった文字列（1 文字または
        /// サロゲートペアの 1 組）の重複のない列挙。
        /// </summary>
        public static List<string> FindUnrepresentable(string text, Encoding encoding)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            var result = new List<string>();
            // Clone gives a writable copy, since the instances from Encoding.GetEncoding are
            // read-only and reject a new fallback; the caller's encoding keeps its own fallback.
            Encoding strict = (Encoding)encoding.Clone();
            strict.EncoderFallback = EncoderFallback.ExceptionFallback;
            for (int i = 0; i < text.Length; i++)
            {
                // A valid high/low surrogate pair is tested as one two-character piece, while a
                // lone surrogate is tested alone. The i += length - 1 plus the loop's i++ then
                // steps past the whole piece.
                int length = char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1])
                    ? 2
                    : 1;
                string piece = text.Substring(i, length);
                i += length - 1;
                // Characters below 0x80 are taken as encodable, and a piece already reported is
                // not tested again, so each unencodable piece appears once, in order of first
                // occurrence. Example: text "XaX" where X cannot be encoded yields just ["X"].
                if (piece[0] < 0x80 || result.Contains(piece))
                {
                    continue;
                }
                try
                {
                    strict.GetBytes(piece);
                }
                catch (EncoderFallbackException)
                {
                    result.Add(piece);
                }
            }
            return result;
        }

        /// <summary>
        /// 表せない文字を含むときの挙動を、利用者が切り替えられる版。
        /// <paramref name="allowReplace"/> が true のときは表せない文字を '?' に置き換えて書き、
        /// false のときは <see cref="WriteAllText(string,string,Encoding)"/> と同じ厳密版になる。
        /// </summary>
        public static void WriteAllText(string path, string text, Encoding encoding, bool allowReplace)
        {
            // With false, the call goes to the strict overload, including its null checks and its
            // exception on unencodable text.
            if (!allowReplace)
            {
                WriteAllText(path, text, encoding);
                return;
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // The clone leaves the caller's encoding unchanged, and the preamble is still read
            // from the original. A null text becomes an empty body, so only the preamble is
            // written. The path is checked inside WriteBytes.
            Encoding copy = (Encoding)encoding.Clone();
            copy.EncoderFallback = new EncoderReplacementFallback("?");
            byte[] preamble = encoding.GetPreamble() ?? new byte[0];
            byte[] body = copy.GetBytes(text ?? string.Empty);
            WriteBytes(path, preamble, body);
        }

        private static byte[] EncodeStrict(string text, Encoding encoding)
        {
            // 既定の Encoding は表せない文字を '?' に置き換えてしまい、
            // ユーザは保存成功とみなしてしまう。例外で「保存できなかった」を明示する。
            Encoding strict = (Encoding)encoding.Clone();
            strict.EncoderFallback = EncoderFallback.ExceptionFallback;
            try
            {
                return strict.GetBytes(text);
            }
            catch (EncoderFallbackException ex)
            {
                // CharUnknownHigh is set only when the failing character is a surrogate pair, so
                // the message shows both halves together; otherwise the single CharUnknown is
                // shown. The new exception keeps the original as its inner exception.
                string detail = ex.CharUnknownHigh != default(char)
                    ? "" + ex.CharUnknownHigh + ex.CharUnknownLow
                    : ex.CharUnknown.ToString();
                throw new EncoderFallbackException(
                    string.Format(
                        "{0} で表せない文字「{1}」が含まれているため保存できません。該当する文字を削除するか、UTF-8 のファイルとして保存してください。",
                        DescribeEncoding(encoding), detail),
                    ex);
            }
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            // An empty or null prefix never matches, so the preamble checks in the read methods
            // skip nothing for encodings without a preamble.
            if (prefix == null || prefix.Length == 0)
            {
                return false;
            }
            // Data shorter than the prefix cannot start with it; this also covers an empty file.
            if (data.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsValidUtf8(byte[] data)
        {
            // throwOnInvalidBytes を true にすると、不正な UTF-8 で
            // DecoderFallbackException が発生する。
            try
            {
                // The whole array is decoded only so that invalid bytes throw; the resulting
                // string is discarded.
                UTF8Encoding encoding = new UTF8Encoding(false, true);
                encoding.GetString(data);
                return true;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }
    }
}
