/*
 * Static boolean checks for user or configuration input: numeric strings and digit counts, string
 * lengths, port numbers, host names, dotted IPv4 addresses, DNS resolvability, image files,
 * Windows file names, an eight-digit check-digit code and single numeric characters. The checks
 * share no state and can be called in any order. Several of them return false early on null or
 * empty input. The image check picks a private helper by extension: it loads GIFs, and it reads
 * bytes at fixed offsets in PNG and WebP files. The class also implements IDisposable, but its
 * dispose path only sets a flag.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace DALVOTIA.ZALVERO.Class
{
    /// <summary>
    /// Every check is static, so callers never need an instance. An instance exists only to be
    /// disposed.
    /// </summary>
    public class Validation : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so a repeated Dispose does nothing more. No other member reads it.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Gives the names Less, Equal and Great to -1, 0 and 1, which IsNumericCharacter compares
        /// against String.CompareTo results.
        /// </summary>
        public enum CharacterCompareResult
        {
            Less = -1,
            Equal = 0,
            Great = 1
        }

        /// <summary>
        /// 문자열이 숫자로 구성되어 있는지 확인한다.
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool NumericCheck(string Value)
        {
            // long.TryParse allows a leading sign and surrounding whitespace, so "-12" and " 7 "
            // pass. Null, empty, decimals and values outside the long range fail.
            if (long.TryParse(Value, out long lValue))
            {
                // 변환 성공
                return true;
            }
            else
            {
                // 변환 실패
                return false;
            }
        }

        /// <summary>
        /// 숫자의 길이가 지정된 값의 길이과 같거나 짧은지 확인한다.
        /// </summary>
        /// <param name="Value">확인하고자 하는 숫자</param>
        /// <param name="Len">기준 길이</param>
        /// <param name="Equal">true: 기준 길이와 같아야 함, false: 기준 값보다 짧아야 함)</param>
        /// <returns></returns>
        public static bool CheckNumLength(int Value, int Len, bool Equal)
        {
            string strText;
            bool returnVal;


            returnVal = false;
            // The length is measured on the decimal text, so a minus sign counts. For example,
            // -123 has length 4. With Value 1234 and Len 4, Equal true gives true, and Equal false
            // with Len 5 also gives true.
            strText = Value.ToString();

            // Equal true needs an exact digit count; Equal false accepts any count up to and
            // including Len.
            if (Equal == true)
            {
                if (strText.Length == Len)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }
            else
            {
                if (strText.Length <= Len)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// 숫자의 길이가 지정된 값의 길이과 같거나 짧은지 확인한다.
        /// </summary>
        /// <param name="Value">확인하고자 하는 숫자</param>
        /// <param name="Len">기준 길이</param>
        /// <param name="Equal">true: 기준 길이와 같아야 함, false: 기준 값보다 짧아야 함)</param>
        /// <returns></returns>
        public static bool CheckNumLength(long Value, int Len, bool Equal)
        {
            string strText;
            bool returnVal;


            returnVal = false;
            // Same logic as the int overload. The long range allows values of up to 19 digits,
            // plus a sign.
            strText = Value.ToString();

            if (Equal == true)
            {
                if (strText.Length == Len)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }
            else
            {
                if (strText.Length <= Len)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// 문자열의 길이가 지정된 값의 길이과 같거나 짧은지 확인한다.
        /// </summary>
        /// <param name="Value">확인하고자 하는 문자열</param>
        /// <param name="Len">기준 길이</param>
        /// <param name="Equal">true: 기준 길이와 같아야 함, false: 기준 값보다 짧아야 함)</param>
        /// <returns></returns>
        public static bool CheckWordLength(string Value, int Len, bool Equal)
        {
            bool returnVal;


            returnVal = false;

            // Null or empty always yields false, even when Len is 0 and an empty string would
            // otherwise satisfy the length rule.
            if (string.IsNullOrEmpty(Value))
            {
                return returnVal;
            }

            if (Equal == true)
            {
                if (Value.Length == Len)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }
            else
            {
                if (Value.Length <= Len)
                {
                    returnVal = true;
                }
                else
                {
                    returnVal = false;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// 문자열에 포트번호가 입력되었는지 확인한다.
        /// </summary>
        /// <param name="Value">확인하고자 하는 문자열</param>
        /// <returns>True: 포트번호 형식</returns>
        public static bool PortNumberCheck(string Value)
        {
            bool returnVal;


            returnVal = false;

            if (string.IsNullOrEmpty(Value))
            {
                return returnVal;
            }

            // int.TryParse also accepts a sign and surrounding whitespace, so "+80" parses to 80
            // and passes.
            if (int.TryParse(Value, out int intVal) == false)
            {
                return returnVal;
            }


            // The range is inclusive at both ends, so "0" and "65535" pass and "65536" or "-1"
            // fail.
            if (intVal < 0 || intVal > 65535)
            {
                return returnVal;
            }

            returnVal = true;

            return returnVal;
        }

        /// <summary>
        /// 호스트네임 문자열 검사
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool CheckHostName(string Value)
        {
            bool returnVal;


            returnVal = false;

            // Value must not be null, because its Length is read before any check. Lengths from 1
            // to 24 pass this step.
            int nLen = Value.Length;
            if (nLen < 1 || nLen > 24)
            {
                return returnVal;
            }

            // Only the first character is tested for a digit. A leading '-' or '.' still reaches
            // the loop and passes.
            char[] chArry = Value.Substring(0, 1).ToArray();
            int asciCode = chArry[0];
            if (asciCode >= 48 && asciCode <= 57)
            {
                return returnVal;
            }

            char[] ArrayValue = Value.ToCharArray();
            int length = ArrayValue.Length;
            // Each character must be an ASCII letter, an ASCII digit, '-' or '.'. The first
            // character outside these ranges, such as '_' or a space, returns false.
            for (int i = 0; i < length; i++)
            {
                // 영대문자 65 ~ 90, 영소문자 97 ~ 122, 숫자 48 ~ 57, -.(45, 46)
                int chVal = ArrayValue[i];
                if (!((chVal >= 65 && chVal <= 90) //영대문자
                    || (chVal >= 97 && chVal <= 122) // 영소문자
                    || (chVal >= 48 && chVal <= 57) // 숫자
                    || (chVal >= 45 && chVal <= 46))) // -.
                {
                    return returnVal;
                }
            }

            returnVal = true;
            return returnVal;
        }

        /// <summary>
        /// IPv4 형식 문자열 검사
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool CheckIPv4Address(string Value)
        {
            bool returnVal;


            returnVal = false;
            if (string.IsNullOrEmpty(Value) || Value.Length < 7 || Value.Length > 15)
            {
                return returnVal;
            }

            int nStrLen = Value.Replace(".", "").Length;
            if ((Value.Length - nStrLen) != 3)
            {
                return returnVal;
            }

            // The pattern only fixes the shape of four digit runs separated by dots. The byte
            // check below enforces each part's numeric range.
            Match match = Regex.Match(Value, @"^(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            if (match.Success)
            {
                // Groups 1 to 4 are the four parts. The first part outside 0 to 255 ends the check
                // with false.
                for (int i = 1; i < 5; i++)
                {
                    if (IsByteRange(match.Groups[i].Value) == false)
                    {
                        return returnVal;
                    }
                }
            }
            else
            {
                return returnVal;
            }

            returnVal = true;
            return returnVal;
        }

        /// <summary>
        /// 문자열이 0 ~ 255 범위의 숫자인지 확인한다.
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        private static bool IsByteRange(string block)
        {
            // byte.TryParse fails for values above 255, for negatives and for non-digits. Leading
            // zeros still parse, so "010" counts as 10 and passes.
            return byte.TryParse(block, out byte bValue);
        }

        /// <summary>
        /// DNS를 통해 IP를 검색할 수 있는지 확인
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool DNSResolveCheck(string Value)
        {
            bool returnVal;


            returnVal = false;
            // Any exception from the lookup, including a failed resolution or an invalid argument,
            // is swallowed and reported as false. The call blocks until the resolver answers.
            try
            {
                // If an IPHostEntry can be retrieved, then the name resolution is successful.
                System.Net.Dns.GetHostEntry(Value);
                returnVal = true;
            }
            catch { }

            return returnVal;
        }

        /// <summary>
        /// 읽을 수 있는 이미지 인지 확인한다.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsReadableImageFile(string path)
        {
            bool bRtn;
            int i;
            string ext;


            bRtn = false;
            // Path.GetExtension keeps the leading dot. The result is lower-cased before
            // comparison, so ".PNG" matches ".png" in Cont.Extensions.
            ext = Path.GetExtension(path).ToLower();
            for (i = 0; i < Cont.Extensions.Length; i++)
            {
                if (Cont.Extensions[i] == ext)
                {
                    // GIF, PNG and WebP defer to their helpers, whose result becomes the return
                    // value. Each helper returns false for an animated file or a failed read.
                    if (Cont.Extensions[i] == ".gif")
                    {
                        bRtn = IsGifAnimationFile(path);
                        break;
                    }
                    else if (Cont.Extensions[i] == ".png")
                    {
                        bRtn = IsPngAnimationFile(path);
                        break;
                    }
                    else if (Cont.Extensions[i] == ".webp")
                    {
                        bRtn = IsWebpAnimationFile(path);
                        break;
                    }

                    // Any other listed extension is accepted by name alone, without opening the
                    // file. An extension not in Cont.Extensions leaves the result false.
                    bRtn = true;
                    break;
                }
            }

            return bRtn;
        }

        /// <summary>
        /// GIF 애니메이션 이미지 인지 확인한다.
        /// </summary>
        /// <param name="path">확인할 파일</param>
        /// <returns></returns>
        private static bool IsGifAnimationFile(string path)
        {
            Image? image = null;
            FileStream fs;

            // A missing file is rejected here before any stream is opened.
            if (File.Exists(path) == false)
            {
                return false;
            }

            try
            {
                // The image is created and tested while the stream is still open. The using block
                // closes the stream, and the finally block then disposes the image.
                using (fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    image = Image.FromStream(fs);
                    // A file that can animate returns false, and a still image returns true. A
                    // file that Image.FromStream cannot decode lands in the catch block and also
                    // returns false.
                    if (ImageAnimator.CanAnimate(image) == true)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns inside the using block. Null is
                // skipped when loading failed.
                image?.Dispose();
            }
        }

        /// <summary>
        /// PNG 애니메이션 이미지 인지 확인한다.
        /// </summary>
        /// <param name="path">확인할 파일</param>
        /// <returns></returns>
        private static bool IsPngAnimationFile(string path)
        {
            // The check only reads four bytes at offset 37 and does not parse chunks. The result
            // depends on what the file holds at that exact position.
            const int manipulateLoc = 37;
            const int manipulateLen = 4;
            FileStream fs;
            byte[] barry;
            try
            {
                barry = new byte[manipulateLen];
                using (fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.Seek(manipulateLoc, SeekOrigin.Begin);
                    // A file too short to supply four bytes at the offset is treated as not
                    // animated and returns true.
                    if (fs.Read(barry, 0, barry.Length) != manipulateLen)
                        return true;
                }
                // When all four bytes equal the fixed values, the file is reported as animated
                // (false). Any difference returns true.
                if (barry[0] == 97 && barry[1] == 99 && 
                    barry[2] == 84 && barry[3] == 76)
                    return false;
                else
                    return true;
            }
            catch
            {
                // A missing file, denied access or any I/O error ends here as false.
                return false;
            }
        }

        /// <summary>
        /// WEBP 애니메이션 이미지 인지 확인한다.
        /// </summary>
        /// <param name="path">확인할 파일</param>
        /// <returns></returns>
        private static bool IsWebpAnimationFile(string path)
        {
            // Same approach as the PNG probe, with four bytes read at offset 30 and a different
            // set of expected values.
            const int manipulateLoc = 30;
            const int manipulateLen = 4;
            FileStream fs;
            byte[] barry;
            try
            {
                barry = new byte[manipulateLen];
                using (fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.Seek(manipulateLoc, SeekOrigin.Begin);
                    if (fs.Read(barry, 0, barry.Length) != manipulateLen)
                        return true;
                }
                // A match on all four bytes returns false. A mismatch returns true, and so does a
                // short read.
                if (barry[0] == 0x41 && barry[1] == 0x4e &&
                    barry[2] == 0x49 && barry[3] == 0x4d)
                    return false;
                else
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 윈도우 시스템에 정의된 파일명 사용 가능 체크
        /// 금지 문자 체크, 파일 이름을 예약하여 사용 할 수 없음 체크
        /// </summary>
        /// <param name="CheckString"></param>
        /// <returns></returns>
        public static bool IsInvalidChar(string CheckString)
        {
            bool returnVal;
            char[] invalidChars;
            string strFileName;
            string strDire;


            returnVal = false;

            // Only the name without its extension is checked against invalid characters and
            // reserved names, so "CON.txt" is judged as "CON".
            strFileName = Path.GetFileNameWithoutExtension(CheckString);
            invalidChars = Path.GetInvalidFileNameChars();

            // 잘못된 파일 문자가 있는지 확인합니다.
            if (strFileName.IndexOfAny(invalidChars) >= 0)
            {
                return returnVal;
            }

            // Backslashes and colons are stripped from the directory part first. This is needed
            // because Path.GetInvalidFileNameChars contains them, and ordinary separators and
            // drive letters would otherwise fail.
            strDire = Path.GetDirectoryName(CheckString).Replace("\\", string.Empty).Replace(":", string.Empty);
            if (strDire.IndexOfAny(invalidChars) >= 0)
            {
                return returnVal;
            }

            // A reserved name must be followed by a dot, a separator or the end. "COM1" and "con"
            // match, but "CONSOLE" does not.
            string pattern = @"(^|\\|/)(CON|PRN|AUX|NUL|CLOCK\$|COM[0-9]|LPT[0-9])(\.|\\|/|$)";
            if (Regex.IsMatch(strFileName, pattern, RegexOptions.IgnoreCase))    // 예약된 파일 이름인지 확인
            {
                return returnVal;
            }

            // True here means every check passed and the name is usable.
            returnVal = true;

            return returnVal;
        }

        /// <summary>
        /// 인증번호 체크 함수
        /// </summary>
        /// <param name="CheckString"></param>
        /// <returns></returns>
        public static bool IsAuthCode(string CheckString)
        {
            bool returnVal;


            returnVal = false;
            if (string.IsNullOrWhiteSpace(CheckString))
            {
                return returnVal;
            }

            // Whitespace-only and null input fail first. Then exactly eight characters are
            // required.
            if (CheckString.Length != 8)
            {
                return returnVal;
            }

            const int LEN = 8;
            string[] strNums = new string[LEN];
            int[] intNums = new int[LEN];
            // Each character is parsed on its own, so a non-digit anywhere, including a sign,
            // rejects the code.
            for (int i = 0; i < LEN; i++)
            {
                strNums[i] = CheckString.Substring(i, 1);
                if (int.TryParse(strNums[i], out intNums[i]) == false)
                {
                    return returnVal;
                }
            }
            // Position 4 is left unweighted because it is the check digit. The other seven digits
            // are weighted 43, 41, 37, 31, 29, 23 and 19.
            intNums[0] = intNums[0] * 43; intNums[1] = intNums[1] * 41;
            intNums[2] = intNums[2] * 37; intNums[3] = intNums[3] * 31;
            intNums[5] = intNums[5] * 29; intNums[6] = intNums[6] * 23;
            intNums[7] = intNums[7] * 19;
            // For "12345678", the weighted sum is 43+82+111+124+174+161+152 = 847. Since 847 % 10
            // is 7 and not 5, the result is false, while "12347678" passes.
            if ((intNums[0] + intNums[1] + intNums[2] + intNums[3] + intNums[5] + intNums[6] + intNums[7]) % 10 == intNums[4])
            {
                returnVal = true;
            }

            return returnVal;
        }

        /// <summary>
        /// 숫자와 연산을 표시할 수 있는 문자인지 확인한다.
        /// </summary>
        /// <param name="Char"></param>
        /// <param name="IncludeDot"></param>
        /// <param name="IncludeMinus"></param>
        /// <returns></returns>
        public static bool IsNumericCharacter(string Char, bool IncludeDot, bool IncludeMinus)
        {
            // Each branch tests the string's sort order against "0" and "9", using the
            // culture-aware String.CompareTo. "5" falls between them and passes.
            if (IncludeDot == false && IncludeMinus == false)
            {
                if (Char.CompareTo("0") == (int)CharacterCompareResult.Less || Char.CompareTo("9") == (int)CharacterCompareResult.Great)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (IncludeDot == false && IncludeMinus == true)
            {
                // Anything outside "0" to "9" is still accepted when it equals "-". The third
                // branch does the same for ".".
                if ((Char.CompareTo("0") == (int)CharacterCompareResult.Less || Char.CompareTo("9") == (int)CharacterCompareResult.Great) && Char.CompareTo("-") != (int)CharacterCompareResult.Equal)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (IncludeDot == true && IncludeMinus == false)
            {
                if ((Char.CompareTo("0") == (int)CharacterCompareResult.Less || Char.CompareTo("9") == (int)CharacterCompareResult.Great) && Char.CompareTo(".") != (int)CharacterCompareResult.Equal)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Both flags set: a string passes when it falls between "0" and "9" or equals
                // either "." or "-".
                if ((Char.CompareTo("0") == (int)CharacterCompareResult.Less || Char.CompareTo("9") == (int)CharacterCompareResult.Great) && Char.CompareTo(".") != (int)CharacterCompareResult.Equal && Char.CompareTo("-") != (int)CharacterCompareResult.Equal)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// No resources are held, so disposing only records that it happened. Derived classes can
        /// override this method to add their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 이 코드를 변경하지 마세요. 'Dispose(bool disposing)' 메서드에 정리 코드를 입력합니다.
            Dispose(disposing: true);
            // Stops the garbage collector from queuing a finalizer for this object after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
