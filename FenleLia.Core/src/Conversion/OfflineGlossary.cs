/*
 * Looks up Vietnamese glosses for Chinese characters and Pāli words in two fixed in-memory tables,
 * with no file or network access. Each lookup method walks its input, skips anything it has
 * already seen, and returns one indented "term : meaning" line for each known term, in order of
 * first appearance. Unknown terms are dropped without notice. The tables are static and only read,
 * so calls share no changing state and may run in any order.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace FenleLia.Core.Conversion;

/// <summary>
/// Hanzi are looked up one character at a time and Pāli one token at a time, and neighbouring units
/// are never joined. A compound such as 菩薩 therefore comes back as two separate lines, one for each
/// character.
/// </summary>
public static class OfflineGlossary
{
    // Common Hanzi to Vietnamese meanings (Buddhist & Traditional classics)
    private static readonly Dictionary<char, string> HanziMeanings = new()
    {
        ['佛'] = "Phật (bậc giác ngộ)", ['法'] = "Pháp (giáo pháp, quy luật, phương pháp)", ['僧'] = "Tăng (tăng đoàn, người xuất gia)",
        ['心'] = "Tâm (lòng, trái tim, ý thức)", ['經'] = "Kinh (kinh điển, trải qua)", ['经'] = "Kinh (kinh điển, trải qua)",
        ['道'] = "Đạo (con đường, chân lý, đạo lý)", ['德'] = "Đức (đạo đức, công đức, phẩm hạnh)", ['禪'] = "Thiền (thiền định, tĩnh lặng)", ['禅'] = "Thiền (thiền định, tĩnh lặng)",
        ['淨'] = "Tịnh (thanh tịnh, trong sạch)", ['净'] = "Tịnh (thanh tịnh, trong sạch)", ['土'] = "Thổ (đất, cõi nước)",
        ['慈'] = "Từ (tình thương, ban vui)", ['悲'] = "Bi (lòng trắc ẩn, cứu khổ)", ['喜'] = "Hỷ (vui mừng, hoan hỷ)", ['捨'] = "Xả (buông xả, bình đẳng)", ['舍'] = "Xả (buông xả; nhà cửa)",
        ['智'] = "Trí (trí tuệ, sáng suốt)", ['慧'] = "Tuệ (trí tuệ thấu suốt)", ['戒'] = "Giới (giới luật, ngăn điều ác)", ['定'] = "Định (thiền định, vững chắc)",
        ['空'] = "Không (tính không, trống rỗng, bầu trời)", ['色'] = "Sắc (vật chất, hình tướng, màu sắc)", ['無'] = "Vô (không có)", ['无'] = "Vô (không có)",
        ['為'] = "Vi (làm, hành động, trở thành)", ['为'] = "Vi (làm, hành động, trở thành)", ['生'] = "Sinh (sống, sinh ra)", ['滅'] = "Diệt (diệt mất, chấm dứt)", ['灭'] = "Diệt (diệt mất, chấm dứt)",
        ['念'] = "Niệm (chánh niệm, ghi nhớ, suy nghĩ)", ['覺'] = "Giác (tỉnh thức, giác ngộ)", ['觉'] = "Giác (tỉnh thức, giác ngộ)", ['悟'] = "Ngộ (tỉnh ngộ, thấu hiểu)",
        ['業'] = "Nghiệp (hành động, nghiệp lực, sự nghiệp)", ['业'] = "Nghiệp (hành động, nghiệp lực, sự nghiệp)", ['緣'] = "Duyên (nhân duyên, điều kiện)", ['缘'] = "Duyên (nhân duyên, điều kiện)",
        ['果'] = "Quả (kết quả, trái cây)", ['輪'] = "Luân (bánh xe, xoay chuyển)", ['轮'] = "Luân (bánh xe, xoay chuyển)", ['迴'] = "Hồi (quay về, luân hồi)",
        ['菩'] = "Bồ (trong Bồ-tát, Bồ-đề)", ['薩'] = "Tát (trong Bồ-tát — hữu tình giác ngộ)", ['萨'] = "Tát (trong Bồ-tát — hữu tình giác ngộ)",
        ['觀'] = "Quán / Quan (quán chiếu, nhìn sâu)", ['观'] = "Quán / Quan (quán chiếu, nhìn sâu)", ['音'] = "Âm (âm thanh, tiếng)",
        ['彌'] = "Di (tràn đầy, trong A-di-đà)", ['弥'] = "Di (tràn đầy, trong A-di-đà)", ['陀'] = "Đà (âm dịch Phạn/Pāli)",
        ['釋'] = "Thích (họ Thích-ca; giải thích)", ['释'] = "Thích (họ Thích-ca; giải thích)", ['迦'] = "Ca (âm dịch trong Thích-ca)",
        ['如'] = "Như (giống như, chân như)", ['來'] = "Lai (đến, trong Như Lai)", ['来'] = "Lai (đến, trong Như Lai)",
        ['般'] = "Bát (trong Bát-nhã — trí tuệ)", ['若'] = "Nhã (trong Bát-nhã; nếu như)", ['波'] = "Ba (sóng; âm dịch Ba-la-mật)",
        ['羅'] = "La (lưới; âm dịch A-la-hán, Ba-la-mật)", ['罗'] = "La (lưới; âm dịch A-la-hán, Ba-la-mật)", ['蜜'] = "Mật (mật ngọt; đáo bỉ ngạn)",
        ['人'] = "Nhân (con người)", ['仁'] = "Nhân (lòng nhân ái)", ['義'] = "Nghĩa (chính nghĩa, ý nghĩa)", ['义'] = "Nghĩa (chính nghĩa, ý nghĩa)", ['禮'] = "Lễ (lễ nghi, kính trọng)", ['礼'] = "Lễ (lễ nghi, kính trọng)",
        ['信'] = "Tín (niềm tin, chữ tín)", ['孝'] = "Hiếu (lòng hiếu thảo)", ['忠'] = "Trung (trung thành, ngay thẳng)",
        ['天'] = "Thiên (trời, tự nhiên)", ['地'] = "Địa (đất)", ['山'] = "Sơn (núi)", ['水'] = "Thủy (nước)", ['火'] = "Hỏa (lửa)", ['風'] = "Phong (gió)", ['风'] = "Phong (gió)",
        ['雲'] = "Vân (mây)", ['云'] = "Vân (mây)", ['日'] = "Nhật (mặt trời, ngày)", ['月'] = "Nguyệt (mặt trăng, tháng)",
        ['明'] = "Minh (sáng rõ, thông suốt)", ['光'] = "Quang (ánh sáng)", ['中'] = "Trung (ở giữa, trung đạo)", ['國'] = "Quốc (đất nước)", ['国'] = "Quốc (đất nước)", ['越'] = "Việt (vượt qua; nước Việt)",
        ['南'] = "Nam (phương Nam)", ['北'] = "Bắc (phương Bắc)", ['東'] = "Đông (phương Đông)", ['东'] = "Đông (phương Đông)", ['西'] = "Tây (phương Tây)",
        ['大'] = "Đại (lớn, rộng lớn)", ['小'] = "Tiểu (nhỏ bé)", ['上'] = "Thượng (trên, cao)", ['下'] = "Hạ (dưới, thấp)",
        ['善'] = "Thiện (tốt lành, điều thiện)", ['惡'] = "Ác (xấu, điều ác)", ['恶'] = "Ác (xấu, điều ác)", ['安'] = "An (bình an, yên ổn)", ['樂'] = "Lạc / Nhạc (an vui; âm nhạc)", ['乐'] = "Lạc / Nhạc (an vui; âm nhạc)",
        ['和'] = "Hòa (hòa bình, hài hòa)", ['平'] = "Bình (bằng phẳng, bình yên)", ['福'] = "Phúc (phước lành, hạnh phúc)", ['祿'] = "Lộc (tài lộc)", ['禄'] = "Lộc (tài lộc)",
        ['壽'] = "Thọ (trường thọ, tuổi thọ)", ['寿'] = "Thọ (trường thọ, tuổi thọ)", ['學'] = "Học (học tập, tri thức)", ['学'] = "Học (học tập, tri thức)", ['文'] = "Văn (văn chương, chữ viết)",
        ['書'] = "Thư (sách, viết)", ['书'] = "Thư (sách, viết)", ['語'] = "Ngữ (ngôn ngữ, lời nói)", ['语'] = "Ngữ (ngôn ngữ, lời nói)", ['漢'] = "Hán (chữ Hán, nhà Hán)", ['汉'] = "Hán (chữ Hán, nhà Hán)",
        ['你'] = "Nễ (bạn, anh/chị)", ['我'] = "Ngã (tôi, bản ngã)", ['好'] = "Hảo (tốt, đẹp)", ['愛'] = "Ái (yêu thương)", ['爱'] = "Ái (yêu thương)", ['謝'] = "Tạ (cảm ơn)", ['谢'] = "Tạ (cảm ơn)",
        ['龍'] = "Long (rồng)", ['龙'] = "Long (rồng)", ['鳳'] = "Phụng (chim phượng)", ['凤'] = "Phụng (chim phượng)", ['蓮'] = "Liên (hoa sen)", ['莲'] = "Liên (hoa sen)", ['花'] = "Hoa (bông hoa)"
    };

    // Common Pāli words to Vietnamese meanings (IAST standard)
    private static readonly Dictionary<string, string> PaliMeanings = new(StringComparer.OrdinalIgnoreCase)
    {
        ["namo"] = "Đảnh lễ, kính lễ, quy kính",
        ["tassa"] = "Đến Ngài ấy (sở hữu/chỉ định cách)",
        ["bhagavato"] = "Đức Thế Tôn, bậc tôn quý đáng kính",
        ["arahato"] = "Bậc A-la-hán, bậc ứng cúng đoạn trừ phiền não",
        ["sammāsambuddhassa"] = "Bậc Chánh Đẳng Giác (tự mình giác ngộ hoàn toàn)",
        ["buddha"] = "Đức Phật, bậc Giác Ngộ",
        ["buddhaṃ"] = "Đức Phật (đối cách)",
        ["dhamma"] = "Pháp, giáo pháp, chân lý, hiện tượng",
        ["dhammaṃ"] = "Giáo Pháp (đối cách)",
        ["saṅgha"] = "Tăng đoàn, chúng Tỳ-kheo thanh tịnh",
        ["saṅghaṃ"] = "Tăng đoàn (đối cách)",
        ["saraṇaṃ"] = "Nơi nương tựa, quy y",
        ["gacchāmi"] = "Con xin đi đến / xin quy y",
        ["nibbāna"] = "Niết-bàn (sự tắt lặng hoàn toàn tham sân si)",
        ["dukkha"] = "Khổ, bất toại nguyện",
        ["dukkhaṃ"] = "Sự khổ (danh từ/đối cách)",
        ["anicca"] = "Vô thường (luôn thay đổi, không bền vững)",
        ["anattā"] = "Vô ngã (không có tự ngã thường hằng)",
        ["mettā"] = "Tâm Từ (tình thương vô điều kiện)",
        ["karuṇā"] = "Tâm Bi (lòng thương xót cứu khổ)",
        ["muditā"] = "Tâm Hỷ (vui theo hạnh phúc người khác)",
        ["upekkhā"] = "Tâm Xả (bình thản, không thiên vị)",
        ["paññā"] = "Trí tuệ (thấu hiểu chân lý)",
        ["sīla"] = "Giới luật, đạo đức",
        ["samādhi"] = "Thiền định, sự nhất tâm",
        ["sati"] = "Chánh niệm, sự tỉnh giác",
        ["vipassanā"] = "Thiền Minh sát (quán chiếu thấy rõ thực tại)",
        ["samatha"] = "Thiền Chỉ (làm lắng dịu tâm)",
        ["kamma"] = "Nghiệp (hành động có chủ ý)",
        ["vipāka"] = "Quả báo của nghiệp",
        ["saṃsāra"] = "Luân hồi (vòng sinh tử)",
        ["bhikkhu"] = "Tỳ-kheo (vị xuất gia nam)",
        ["bhikkhunī"] = "Tỳ-kheo-ni (vị xuất gia nữ)",
        ["sutta"] = "Kinh (lời dạy của Đức Phật)",
        ["vinaya"] = "Luật tạng (giới luật Tăng đoàn)",
        ["abhidhamma"] = "Vi Diệu Pháp / Luận tạng",
        ["tipiṭaka"] = "Tam Tạng kinh điển (Kinh - Luật - Luận)",
        ["bodhi"] = "Bồ-đề (sự giác ngộ)",
        ["arahant"] = "Bậc A-la-hán",
        ["kusala"] = "Thiện, lành mạnh, khéo léo",
        ["akusala"] = "Bất thiện, không lành mạnh",
        ["lobha"] = "Tham lam, dính mắc",
        ["dosa"] = "Sân hận, giận dữ",
        ["moha"] = "Si mê, vô minh",
        ["dāna"] = "Bố thí, sự cho đi rộng lượng",
        ["khanti"] = "Nhẫn nại, kham nhẫn",
        ["viriya"] = "Tinh tấn, nỗ lực chân chính",
        ["jhāna"] = "Thiền na (trạng thái định sâu)",
        ["magga"] = "Đạo, con đường (Bát Chánh Đạo)",
        ["phala"] = "Thánh quả, kết quả",
        ["sacca"] = "Chân lý, sự thật (Tứ Diệu Đế)",
        ["citta"] = "Tâm, tâm thức",
        ["rūpa"] = "Sắc pháp, vật chất",
        ["vedanā"] = "Thọ (cảm giác lạc, khổ, trung tính)",
        ["saññā"] = "Tưởng (tri giác, nhận biết)",
        ["saṅkhāra"] = "Hành (các tâm hành, tạo tác)",
        ["viññāṇa"] = "Thức (nhận thức)",
        ["sādhu"] = "Lành thay! Tốt đẹp thay!"
    };

    /// <summary>
    /// Returns an empty list for empty input or when no character is in the table, and never throws
    /// for unknown characters. A null argument throws as soon as the loop starts.
    /// </summary>
    public static List<string> LookupHanziGlossary(string hanziText)
    {
        var list = new List<string>();
        // Tracks every character seen so far, whether or not it has a meaning, so that each one is
        // checked only once.
        var found = new HashSet<char>();
        // A string is walked by UTF-16 code unit. A character outside the Basic Multilingual Plane
        // arrives as two surrogate halves, neither of which matches a char key, so it yields no
        // line.
        foreach (var ch in hanziText)
        {
            // HashSet.Add returns false for a repeat, so the first occurrence decides where a
            // character appears in the output. For example, "佛法佛" gives a line for 佛 and then one
            // for 法, and the second 佛 is skipped.
            if (found.Add(ch))
            {
                // The table lists traditional and simplified forms as separate keys, so 經 and 经
                // each find a meaning and each get their own line when both appear.
                if (HanziMeanings.TryGetValue(ch, out var meaning))
                {
                    // The two leading spaces are part of the returned text, so callers receive
                    // lines that are already indented.
                    list.Add($"  {ch} : {meaning}");
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Works like the Hanzi lookup, but on words: the text is split into tokens, repeats are
    /// skipped ignoring case, and each known token gives one line.
    /// </summary>
    public static List<string> LookupPaliGlossary(string iastText)
    {
        var list = new List<string>();
        // Duplicate checking ignores case, so "Namo tassa, namo" counts namo only once and
        // produces two lines in total. The first spelling seen, "Namo", is the one shown in the
        // output.
        var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Only whitespace and the listed punctuation split words. A token next to any other mark,
        // such as "dhamma:" or a quoted word, keeps that mark and finds no meaning.
        // RemoveEmptyEntries discards the empty pieces left between runs of separators, such as ",
        // ".
        foreach (var w in iastText.Split(new[] { ' ', '\t', '\r', '\n', ',', '.', ';', '!', '?', '(', ')' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Adding the token before the lookup means a repeated unknown word is also skipped. It
            // is never looked up twice.
            if (found.Add(w))
            {
                // The comparison ignores case only. Diacritics must match exactly, so "dhammam"
                // misses the "dhammaṃ" key. A macron typed as a separate combining mark also fails
                // to match the precomposed form in the table.
                if (PaliMeanings.TryGetValue(w, out var meaning))
                {
                    // The token is printed as it appeared in the text, not in the table's
                    // lower-case spelling.
                    list.Add($"  {w} : {meaning}");
                }
            }
        }
        // Like the Hanzi lookup, this gives an empty list when nothing matches and a fresh list on
        // every call.
        return list;
    }
}
