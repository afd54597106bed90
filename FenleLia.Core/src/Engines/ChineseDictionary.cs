/*
 * Looks up candidate Chinese characters and words for a Pinyin or Hán-Việt input, and converts
 * hanzi back into space-separated Pinyin or Hán-Việt readings. Each lookup fills one deduplicated
 * list in a fixed order: user custom matches, exact phrase or syllable hits, a greedy
 * multi-syllable composition, then prefix matches as a fallback. When there is more than one
 * result, the list is reordered by ChineseUserDictionary.GetFrequency. The reverse conversions use
 * character-to-reading maps built lazily, on first use, from the same static syllable tables, so
 * an edit to those tables changes both directions.
 */
using System.Text;
using FenleLia.Core.Conversion;

namespace FenleLia.Core.Engines;

/// <summary>
/// Chinese character lookup: Pinyin → 汉字 and Hán-Việt → 漢字.
/// Enter Pinyin or Hán-Việt without tone marks and get candidate characters.
/// </summary>
public static class ChineseDictionary
{
    /// <summary>
    /// Look up Chinese characters by Pinyin (without tone marks).
    /// Example: "nihao" → ["你好", "您好"]
    /// </summary>
    public static IReadOnlyList<string> LookupPinyin(string input, bool traditional)
    {
        // Null and empty input both return an empty list before the user dictionary or any table
        // is queried.
        if (string.IsNullOrEmpty(input)) return [];

        // results keeps the order candidates were first found, and seen makes each Add idempotent;
        // the final frequency sort uses that order as its tie-breaker.
        var results = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Every candidate passes through this helper so that conversion and deduplication happen
        // in one place; adding to results directly would allow duplicates.
        void Add(string s)
        {
            // The Traditional conversion runs before deduplication, so two different simplified
            // candidates that convert to the same traditional string produce a single entry.
            var converted = traditional ? ChineseConverter.ToTraditional(s) : s;
            if (seen.Add(converted))
                results.Add(converted);
        }

        // 0. First: check user custom dictionary (always prioritized)
        foreach (var custom in ChineseUserDictionary.GetCustomMatches(input))
            Add(custom);

        // 1. Then: check phrase dictionary
        if (PinyinPhrases.TryGetValue(input, out var phrases))
            foreach (var p in phrases) Add(p);

        // 2. Then: direct syllable lookup (single char)
        if (PinyinSyllables.TryGetValue(input, out var chars))
        {
            // Each character in the syllable's string becomes a separate single-character
            // candidate, kept in the order the table lists them.
            foreach (char c in chars)
                Add(c.ToString());
        }

        // 3. TryCompose: try to compose two or more syllables from input
        if (input.Length >= 4)
        {
            // This runs even after an exact phrase hit. For "nihao" it composes 你好 from "ni" and
            // "hao", which Add then drops as a duplicate of the phrase entry; for "zhongguo" it
            // composes 中国 from "zhong" and "guo".
            var composed = TryComposeMultiSyllable(input, PinyinSyllables);
            if (composed is not null)
                Add(composed);
        }

        // 4. Prefix matching for partial input
        if (results.Count < 9 && input.Length >= 2)
        {
            // Prefix fallback only runs while fewer than 9 candidates exist and the input has at
            // least two letters. It walks the table in its enumeration order, so which prefixed
            // keys contribute depends on that order.
            foreach (var (key, value) in PinyinPhrases)
            {
                // Exact keys are skipped because steps 1 and 2 already added them. The comparison
                // ignores case, matching the comparers of both tables.
                if (key.StartsWith(input, StringComparison.OrdinalIgnoreCase) && !key.Equals(input, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var p in value) Add(p);
                    // The limit is checked only after a key's whole phrase array has been added,
                    // so the count can end slightly above 18.
                    if (results.Count >= 18) break;
                }
            }
        }

        // This fallback has no length check, so a single letter such as "z" still collects
        // characters from every syllable that starts with it.
        if (results.Count < 9)
        {
            // For "zh", the phrase loop first adds 中国, 中文 and 智慧, and this loop then adds up to
            // three characters from each zh… syllable until the count reaches 18 or more.
            foreach (var (key, value) in PinyinSyllables)
            {
                if (key.StartsWith(input, StringComparison.OrdinalIgnoreCase) && !key.Equals(input, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first three characters of each prefixed syllable are used, so that
                    // one long entry does not fill the list on its own.
                    foreach (char c in value.Take(3))
                        Add(c.ToString());
                    if (results.Count >= 18) break;
                }
            }
        }

        // GetFrequency is called once per candidate with the original input. Candidates are
        // ordered by descending frequency, and ties keep their discovery order through idx, so
        // custom matches stay first only among equal frequencies. A list of zero or one item is
        // returned unsorted.
        return results.Count > 1 ? results.Select((item, idx) => (item, freq: ChineseUserDictionary.GetFrequency(input, item), idx))
            .OrderByDescending(x => x.freq).ThenBy(x => x.idx).Select(x => x.item).ToList() : results;
    }

    /// <summary>
    /// Look up Chinese characters by Hán-Việt (Sino-Vietnamese without tones).
    /// Example: "ngoc" → ["玉"]
    /// </summary>
    public static IReadOnlyList<string> LookupHanViet(string input)
    {
        // As in LookupPinyin, null or empty input yields an empty list.
        if (string.IsNullOrEmpty(input)) return [];

        var results = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // Unlike the Pinyin helper, this adds strings unchanged. The Hán-Việt table already holds
        // traditional forms, and there is no simplified or traditional option.
        void Add(string s)
        {
            if (seen.Add(s)) results.Add(s);
        }

        // 0. First: check user custom dictionary (always prioritized)
        foreach (var custom in ChineseUserDictionary.GetCustomMatches(input))
            Add(custom);

        // For "ngoc" this adds 玉. Composition then sees a single four-letter syllable and returns
        // null, and no other key starts with "ngoc", so the result is just ["玉"].
        if (HanVietMap.TryGetValue(input, out var chars))
        {
            foreach (char c in chars) Add(c.ToString());
        }

        // Composition needs at least four letters. For "vietnam" it matches "viet" and then "nam",
        // and adds 越南.
        if (input.Length >= 4)
        {
            var composed = TryComposeMultiSyllable(input, HanVietMap);
            if (composed is not null)
                Add(composed);
        }

        // Prefix fallback
        if (results.Count < 9 && input.Length >= 2)
        {
            // Hán-Việt has only this single prefix pass, because there is no phrase table on this
            // side.
            foreach (var (key, value) in HanVietMap)
            {
                if (key.StartsWith(input, StringComparison.OrdinalIgnoreCase) && !key.Equals(input, StringComparison.OrdinalIgnoreCase))
                {
                    // At most three characters are taken from each prefixed syllable, the same
                    // limit as the Pinyin syllable fallback.
                    foreach (char c in value.Take(3))
                        Add(c.ToString());
                    // The count is checked after each key's characters are added, so the final
                    // list can hold slightly more than 18 entries.
                    if (results.Count >= 18) break;
                }
            }
        }

        // Same ordering rule as LookupPinyin: descending user frequency, with ties in discovery
        // order, and no sort for zero or one result.
        return results.Count > 1 ? results.Select((item, idx) => (item, freq: ChineseUserDictionary.GetFrequency(input, item), idx))
            .OrderByDescending(x => x.freq).ThenBy(x => x.idx).Select(x => x.item).ToList() : results;
    }

    /// <summary>
    /// Compose a multi-syllable Chinese word from a concatenated Pinyin input,
    /// taking the first character of each syllable.
    /// E.g., "yuenan" → "月南" using syllable dict: yue+nan.
    /// Greedily takes the longest syllable match at each position.
    /// </summary>
    private static string? TryComposeMultiSyllable(string input, Dictionary<string, string> syllableMap)
    {
        // Collects the first, most common character of each matched syllable, in input order.
        var result = new StringBuilder();
        int pos = 0;
        // Counts matched syllables so that an input made of one whole syllable can be rejected at
        // the end.
        int matchedSyllables = 0;

        // Each pass consumes exactly one syllable at pos, or gives up; the loop ends only when the
        // whole input has been consumed.
        while (pos < input.Length)
        {
            bool matched = false;
            // Tries the longest substring first, down to one letter. The longest keys in both
            // tables have six letters, so a cap of 7 never cuts one off. There is no backtracking:
            // "chuangu" takes "chuang", finds no key for "u", and returns null, although "chuan"
            // plus "gu" would have matched.
            for (int len = Math.Min(7, input.Length - pos); len >= 1; len--)
            {
                string sub = input.Substring(pos, len);
                // The table comparer ignores case, so mixed-case input matches. A key with an
                // empty character string is treated as no match, so chars[0] never fails.
                if (syllableMap.TryGetValue(sub, out var chars) && chars.Length > 0)
                {
                    // Only the first listed character is used. "nihao" therefore gives 你 for "ni"
                    // and 好 for "hao".
                    result.Append(chars[0]);
                    pos += len;
                    matchedSyllables++;
                    matched = true;
                    break;
                }
            }
            // Any position where no syllable matches makes the whole composition fail, so partly
            // recognised input gives no composed candidate.
            if (!matched) return null;
        }

        // A single syllable returns null even when it covers the whole input. For "xian", the
        // four-letter key matches whole, so the count is 1 and nothing is composed; the direct
        // lookup already covers that case.
        return matchedSyllables >= 2 ? result.ToString() : null;
    }

    /// <summary>
    /// Convert Chinese hanzi text to Pinyin syllables (space-separated).
    /// Unknown characters are appended as-is.
    /// </summary>
    public static string HanziToPinyin(string hanziText)
    {
        // Null comes back as null and empty as empty, rather than as a converted string.
        if (string.IsNullOrEmpty(hanziText)) return hanziText;

        // Accessing Value builds the reverse map once, on first use; later calls reuse the same
        // dictionary.
        var reverseMap = ReversePinyin.Value;
        var result = new List<string>(hanziText.Length);

        // Iteration is by UTF-16 char, so a character outside the Basic Multilingual Plane arrives
        // as two surrogate halves. Neither matches the map, and each is kept as its own token.
        foreach (char c in hanziText)
        {
            // Known characters become their reading. Other non-whitespace characters pass through
            // as separate tokens, and whitespace is dropped. For example, "你好 A" gives "ni", "hao"
            // and "A".
            if (reverseMap.TryGetValue(c, out var pinyin))
                result.Add(pinyin);
            else if (!char.IsWhiteSpace(c))
                result.Add(c.ToString());
        }

        // Joining with single spaces produces "ni hao A" for the example above, so the input's own
        // spacing is not preserved.
        return string.Join(" ", result);
    }

    /// <summary>
    /// Convert Chinese hanzi text to Hán-Việt (Sino-Vietnamese, no tone marks, space-separated).
    /// Unknown characters are appended as-is.
    /// </summary>
    public static string HanziToHanViet(string hanziText)
    {
        // Same null and empty handling as HanziToPinyin.
        if (string.IsNullOrEmpty(hanziText)) return hanziText;

        // The Hán-Việt reverse map also holds simplified forms, so simplified text converts as
        // well as traditional text.
        var reverseMap = ReverseHanViet.Value;
        var result = new List<string>(hanziText.Length);

        foreach (char c in hanziText)
        {
            // A character listed under several readings maps to only one reading: whichever the
            // map builder kept.
            if (reverseMap.TryGetValue(c, out var hanviet))
                result.Add(hanviet);
            else if (!char.IsWhiteSpace(c))
                result.Add(c.ToString());
        }

        // Output tokens are joined with single spaces, and unmatched characters stay in place as
        // their own tokens.
        return string.Join(" ", result);
    }

    // Common Pinyin → Chinese character mappings (without tone marks)
    private static readonly Dictionary<string, string[]> PinyinPhrases = new(StringComparer.OrdinalIgnoreCase)
    {
        // Common words
        ["nihao"] = ["你好", "您好"],
        ["xiexie"] = ["谢谢"],
        ["zhongguo"] = ["中国"],
        ["yuenan"] = ["越南"],
        ["zhongwen"] = ["中文"],
        ["hanyu"] = ["汉语"],
        ["hanzi"] = ["汉字"],

        // Buddhist terms
        ["fofa"] = ["佛法"],
        ["xinjing"] = ["心经"],
        ["pali"] = ["巴利"],
        ["fotu"] = ["佛陀"],
        ["fotuo"] = ["佛陀"],
        ["niepan"] = ["涅槃"],
        ["pusa"] = ["菩萨"],
        ["amitofo"] = ["阿弥陀佛"],
        ["emituofo"] = ["阿弥陀佛"],
        ["guanyin"] = ["观音"],
        ["chanzong"] = ["禅宗"],

        // Common phrases
        ["daode"] = ["道德"],
        ["heping"] = ["和平"],
        ["kuaile"] = ["快乐"],
        ["xingfu"] = ["幸福"],
        ["pengyou"] = ["朋友"],
        ["laoshi"] = ["老师"],
        ["xuesheng"] = ["学生"],
        ["gongzuo"] = ["工作"],
        ["shijian"] = ["时间"],
        ["shijie"] = ["世界"],
        ["diannao"] = ["电脑"],
        ["shouji"] = ["手机"],
        ["ruanjian"] = ["软件"],
        ["wenti"] = ["问题"],
        ["fangfa"] = ["方法"],
        ["zhihui"] = ["智慧"],
        ["cibei"] = ["慈悲"],
        ["gongde"] = ["功德"],
        ["jingtu"] = ["净土"],
        ["ziran"] = ["自然"],
        ["renmin"] = ["人民"],
        ["wenhua"] = ["文化"],
        ["lishi"] = ["历史"],
        ["xiexie"] = ["谢谢"],
        ["zaijian"] = ["再见"],
        ["duibuqi"] = ["对不起"],
        ["meiguanxi"] = ["没关系"],
        ["henhao"] = ["很好"],
        ["feichang"] = ["非常"],
        ["xihuan"] = ["喜欢"],
        ["mingtian"] = ["明天"],
        ["jintian"] = ["今天"],
        ["zuotian"] = ["昨天"],
        ["xianzai"] = ["现在"],
        ["yihou"] = ["以后"],
        ["yiqian"] = ["以前"],
        ["shenme"] = ["什么"],
        ["zenme"] = ["怎么"],
        ["weishenme"] = ["为什么"],
    };

    // Single syllable → common characters (Pinyin without tones)
    private static readonly Dictionary<string, string> PinyinSyllables = new(StringComparer.OrdinalIgnoreCase)
    {
        // A
        ["a"] = "阿啊呵腌", ["ai"] = "爱哀埃矮碍艾",
        ["an"] = "安按案暗岸俺",
        ["ang"] = "昂肮",
        ["ao"] = "奥傲澳熬袄",

        // B
        ["ba"] = "八把吧爸巴拔霸罢",
        ["bai"] = "白百拜败摆柏",
        ["ban"] = "半办班般版伴板搬",
        ["bang"] = "帮棒旁绑榜",
        ["bao"] = "报保宝包抱饱薄暴",
        ["bei"] = "北被背倍悲备杯辈卑",
        ["ben"] = "本奔笨苯",
        ["beng"] = "崩蹦泵",
        ["bi"] = "比必笔闭壁避币毕彼碧",
        ["bian"] = "变边便编遍辩辨鞭",
        ["biao"] = "表标镖",
        ["bie"] = "别憋瘪",
        ["bin"] = "宾滨彬",
        ["bing"] = "并病兵冰饼柄",
        ["bo"] = "波博拨播伯勃薄泊般",
        ["bu"] = "不部步布补捕怖步",

        // C
        ["ca"] = "擦",
        ["cai"] = "才财采菜彩猜裁材",
        ["can"] = "参残惨餐灿蚕",
        ["cang"] = "藏苍仓沧",
        ["cao"] = "草操曹槽",
        ["ce"] = "策测侧册厕",
        ["ceng"] = "曾层蹭",
        ["cha"] = "茶查差察插叉刹",
        ["chai"] = "拆柴",
        ["chan"] = "禅产阐缠蝉馋",
        ["chang"] = "长常场厂唱昌畅尝肠",
        ["chao"] = "超朝潮炒吵抄嘲",
        ["che"] = "车彻撤扯",
        ["chen"] = "陈沉晨尘臣称衬",
        ["cheng"] = "成城程称承诚乘呈澄",
        ["chi"] = "吃持尺迟池赤齿痴翅",
        ["chong"] = "重充冲虫崇宠",
        ["chou"] = "抽愁筹丑臭酬",
        ["chu"] = "出处初除储触楚厨础",
        ["chuan"] = "传船穿川串喘",
        ["chuang"] = "创窗床闯",
        ["chui"] = "吹垂锤",
        ["chun"] = "春纯唇蠢",
        ["chuo"] = "戳辍",
        ["ci"] = "慈此词次辞刺磁瓷",
        ["cong"] = "从聪丛匆葱",
        ["cou"] = "凑",
        ["cu"] = "粗促醋卒",
        ["cuan"] = "窜篡",
        ["cui"] = "催翠脆粹",
        ["cun"] = "存村寸",
        ["cuo"] = "错措挫搓",

        // D
        ["da"] = "大打达答搭",
        ["dai"] = "代带待戴袋贷呆",
        ["dan"] = "但单担淡蛋弹丹胆诞",
        ["dang"] = "当党档挡荡",
        ["dao"] = "道到导倒岛刀盗稻悼",
        ["de"] = "的得德",
        ["deng"] = "等登灯邓凳",
        ["di"] = "地第低底帝弟敌抵递滴",
        ["dian"] = "点电店典殿垫颠",
        ["diao"] = "调掉钓雕吊",
        ["die"] = "跌叠蝶爹",
        ["ding"] = "定顶订丁盯鼎",
        ["diu"] = "丢",
        ["dong"] = "东动懂冬洞冻董",
        ["dou"] = "都斗豆抖",
        ["du"] = "度读独都毒渡督赌肚杜",
        ["duan"] = "段短断端锻",
        ["dui"] = "对队堆兑",
        ["dun"] = "顿盾吨蹲炖",
        ["duo"] = "多夺朵躲堕",

        // E
        ["e"] = "阿恶饿额俄鹅额",
        ["en"] = "恩嗯",
        ["er"] = "而二儿耳尔",

        // F
        ["fa"] = "法发罚乏阀",
        ["fan"] = "反翻范犯烦繁凡饭返",
        ["fang"] = "方放房防访仿芳妨",
        ["fei"] = "非飞费肥废肺妃匪",
        ["fen"] = "分份纷粉奋愤芬坟",
        ["feng"] = "风封丰峰奉疯逢蜂凤",
        ["fo"] = "佛",
        ["fou"] = "否",
        ["fu"] = "福服复父夫富负付附扶佛符浮腐",

        // G
        ["ga"] = "嘎",
        ["gai"] = "改该概盖钙",
        ["gan"] = "感干敢甘赶肝杆",
        ["gang"] = "刚钢港纲岗缸",
        ["gao"] = "高告稿搞膏糕",
        ["ge"] = "个各歌革格哥割隔阁葛",
        ["gei"] = "给",
        ["gen"] = "根跟",
        ["geng"] = "更耕庚梗",
        ["gong"] = "工公功共供攻宫恭贡弓",
        ["gou"] = "够构购狗沟钩",
        ["gu"] = "古故固顾股骨鼓谷孤估",
        ["gua"] = "挂瓜刮寡",
        ["guai"] = "怪乖拐",
        ["guan"] = "观关管官馆惯冠贯灌",
        ["guang"] = "光广逛",
        ["gui"] = "规归贵鬼桂轨柜跪龟",
        ["gun"] = "滚棍",
        ["guo"] = "国过果郭锅裹",

        // H
        ["ha"] = "哈",
        ["hai"] = "还海害孩亥骇",
        ["han"] = "汉寒含喊汗韩旱涵",
        ["hang"] = "行航杭巷",
        ["hao"] = "好号毫豪浩耗",
        ["he"] = "和合何河喝核荷贺赫",
        ["hei"] = "黑嘿",
        ["hen"] = "很恨狠痕",
        ["heng"] = "横恒衡哼",
        ["hong"] = "红洪宏鸿轰虹弘",
        ["hou"] = "后候厚猴侯喉",
        ["hu"] = "护互户呼湖乎胡虎忽糊",
        ["hua"] = "华化话花画划滑",
        ["huai"] = "怀坏淮",
        ["huan"] = "还换欢环缓患幻唤",
        ["huang"] = "黄皇荒慌晃谎煌",
        ["hui"] = "会回慧灰挥汇毁恢悔辉惠绘",
        ["hun"] = "婚混魂昏",
        ["huo"] = "活火或货获伙祸惑",

        // J
        ["ji"] = "机及己几极记基级集计济技际既纪继寂绩击激鸡吉",
        ["jia"] = "家加价假架甲佳嫁夹嘉迦",
        ["jian"] = "见间建件坚简减检健剑渐尖肩兼监剪鉴",
        ["jiang"] = "将讲江降奖姜疆蒋",
        ["jiao"] = "教交叫较角觉脚校焦胶骄轿",
        ["jie"] = "界解接节结戒街借阶皆捷杰姐截洁",
        ["jin"] = "进今金近紧尽禁斤劲锦浸晋",
        ["jing"] = "经精净静京境景警敬竟镜晶井惊竞",
        ["jiong"] = "窘炯",
        ["jiu"] = "就九久救旧究酒纠",
        ["ju"] = "据局具举句居聚剧巨拒距俱拘菊",
        ["juan"] = "卷捐倦绢",
        ["jue"] = "觉决绝掘爵",
        ["jun"] = "军均君俊峻菌",

        // K
        ["ka"] = "卡咖",
        ["kai"] = "开凯慨",
        ["kan"] = "看刊砍堪勘",
        ["kang"] = "康抗慷炕",
        ["kao"] = "考靠烤",
        ["ke"] = "可科克客课刻颗渴壳",
        ["ken"] = "肯恳啃",
        ["keng"] = "坑",
        ["kong"] = "空控恐孔",
        ["kou"] = "口扣寇",
        ["ku"] = "苦库哭酷裤枯窟",
        ["kua"] = "跨夸垮",
        ["kuai"] = "快块会筷",
        ["kuan"] = "宽款",
        ["kuang"] = "况狂矿框旷",
        ["kui"] = "亏愧窥溃",
        ["kun"] = "困昆坤捆",
        ["kuo"] = "扩阔括",

        // L
        ["la"] = "拉啦辣蜡腊",
        ["lai"] = "来赖莱",
        ["lan"] = "兰蓝览懒烂拦篮栏",
        ["lang"] = "浪朗狼廊",
        ["lao"] = "老劳牢捞",
        ["le"] = "了乐勒",
        ["lei"] = "类累雷泪蕾",
        ["leng"] = "冷愣棱",
        ["li"] = "理力立利里历离礼李例丽励厉粒黎梨",
        ["lia"] = "俩",
        ["lian"] = "连联练莲脸恋怜廉链",
        ["liang"] = "两量亮良凉粮梁辆",
        ["liao"] = "了料聊疗辽僚",
        ["lie"] = "列烈裂猎劣",
        ["lin"] = "林临邻淋琳",
        ["ling"] = "领灵令另零龄凌岭铃",
        ["liu"] = "流留六刘柳溜硫",
        ["long"] = "龙隆笼拢聋",
        ["lou"] = "楼漏露搂",
        ["lu"] = "路录陆露鲁卢炉鹿绿",
        ["lv"] = "律绿旅虑率滤屡履",
        ["luan"] = "乱卵",
        ["lue"] = "略掠",
        ["lun"] = "论轮伦沦",
        ["luo"] = "落罗逻络洛骆",

        // M
        ["ma"] = "吗马妈码麻骂玛",
        ["mai"] = "买卖麦脉迈埋",
        ["man"] = "满慢漫蛮瞒",
        ["mang"] = "忙盲茫芒",
        ["mao"] = "毛贸冒貌猫帽矛茂",
        ["me"] = "么",
        ["mei"] = "没美每妹煤眉梅媒枚魅",
        ["men"] = "们门闷",
        ["meng"] = "梦猛蒙盟孟萌",
        ["mi"] = "密秘米迷弥蜜谜觅",
        ["mian"] = "面免棉眠绵勉缅",
        ["miao"] = "妙秒苗庙描瞄",
        ["mie"] = "灭蔑",
        ["min"] = "民敏悯皿",
        ["ming"] = "明名命鸣铭",
        ["miu"] = "谬",
        ["mo"] = "魔模莫末默磨摸膜墨脉",
        ["mou"] = "某谋",
        ["mu"] = "目木母幕墓牧慕募穆",

        // N
        ["na"] = "那拿哪纳呐钠",
        ["nai"] = "乃耐奶奈",
        ["nan"] = "南难男",
        ["nang"] = "囊",
        ["nao"] = "脑闹恼",
        ["ne"] = "呢",
        ["nei"] = "内",
        ["nen"] = "嫩",
        ["neng"] = "能",
        ["ni"] = "你尼泥拟逆匿腻",
        ["nian"] = "年念粘",
        ["niang"] = "娘酿",
        ["niao"] = "鸟尿",
        ["nie"] = "涅捏",
        ["nin"] = "您",
        ["ning"] = "宁凝拧",
        ["niu"] = "牛扭纽",
        ["nong"] = "农浓弄",
        ["nu"] = "努怒奴",
        ["nv"] = "女",
        ["nuan"] = "暖",
        ["nue"] = "虐",
        ["nuo"] = "诺挪",

        // O
        ["o"] = "哦",
        ["ou"] = "欧偶呕",

        // P
        ["pa"] = "怕爬帕",
        ["pai"] = "派排拍牌",
        ["pan"] = "判盘盼攀叛般",
        ["pang"] = "旁胖庞",
        ["pao"] = "跑炮泡抛袍",
        ["pei"] = "配培陪赔佩",
        ["pen"] = "喷盆",
        ["peng"] = "朋碰棚彭捧膨",
        ["pi"] = "批皮匹疲啤脾辟屁",
        ["pian"] = "片偏篇骗",
        ["piao"] = "票飘漂",
        ["pie"] = "撇瞥",
        ["pin"] = "品贫频拼聘",
        ["ping"] = "平评凭瓶屏坪萍",
        ["po"] = "破迫婆坡魄泼颇",
        ["pou"] = "剖",
        ["pu"] = "普菩铺朴扑谱瀑",

        // Q
        ["qi"] = "起其气期七奇器齐企启妻弃骑棋旗启泣欺",
        ["qia"] = "恰洽卡",
        ["qian"] = "前千钱签迁浅欠牵铅谦潜虔",
        ["qiang"] = "强抢墙枪腔",
        ["qiao"] = "桥巧悄敲侨翘俏",
        ["qie"] = "切且窃茄",
        ["qin"] = "亲勤侵琴秦禽",
        ["qing"] = "清请情轻青庆倾晴氢",
        ["qiong"] = "穷琼",
        ["qiu"] = "求球秋丘囚",
        ["qu"] = "去区取曲趣趋驱屈渠躯",
        ["quan"] = "全权泉劝圈拳",
        ["que"] = "却确缺雀",
        ["qun"] = "群裙",

        // R
        ["ran"] = "然燃染",
        ["rang"] = "让嚷",
        ["rao"] = "绕扰饶",
        ["re"] = "热惹",
        ["ren"] = "人认任忍仁刃韧",
        ["reng"] = "仍扔",
        ["ri"] = "日",
        ["rong"] = "容荣融溶熔绒",
        ["rou"] = "肉柔揉",
        ["ru"] = "如入乳辱儒",
        ["ruan"] = "软阮",
        ["rui"] = "瑞锐蕊",
        ["run"] = "润闰",
        ["ruo"] = "若弱",

        // S
        ["sa"] = "萨撒洒",
        ["sai"] = "赛塞",
        ["san"] = "三散伞",
        ["sang"] = "丧桑",
        ["sao"] = "扫骚嫂",
        ["se"] = "色涩瑟",
        ["sen"] = "森",
        ["seng"] = "僧",
        ["sha"] = "杀沙纱傻刹砂",
        ["shai"] = "晒筛",
        ["shan"] = "善山闪衫删扇陕",
        ["shang"] = "上商伤尚赏晌",
        ["shao"] = "少烧绍稍哨",
        ["she"] = "社设舍涉摄射蛇舌奢",
        ["shen"] = "深身神审甚伸申慎沉肾",
        ["sheng"] = "生声胜省圣升盛绳剩",
        ["shi"] = "是时十使事世实市师识始士势室示试视释石失食诗史施湿适逝",
        ["shou"] = "手受收首守售授寿瘦兽",
        ["shu"] = "书数树属术述输熟舒疏暑鼠叔殊",
        ["shua"] = "刷耍",
        ["shuai"] = "率衰帅摔",
        ["shuan"] = "栓",
        ["shuang"] = "双爽霜",
        ["shui"] = "水谁睡税",
        ["shun"] = "顺瞬",
        ["shuo"] = "说硕",
        ["si"] = "四思死司丝私似寺斯撕饲",
        ["song"] = "送松宋颂耸",
        ["sou"] = "搜",
        ["su"] = "素速苏诉俗肃宿塑溯",
        ["suan"] = "算酸蒜",
        ["sui"] = "岁随虽碎遂穗",
        ["sun"] = "孙损笋",
        ["suo"] = "所缩索锁琐",

        // T
        ["ta"] = "他她它塔踏塌",
        ["tai"] = "太台态抬泰胎",
        ["tan"] = "谈探弹叹贪坦炭坛摊",
        ["tang"] = "唐堂汤糖躺烫",
        ["tao"] = "讨套逃陶涛桃掏",
        ["te"] = "特",
        ["teng"] = "腾疼藤",
        ["ti"] = "体提题替梯踢剔",
        ["tian"] = "天田添甜填",
        ["tiao"] = "条调跳挑",
        ["tie"] = "铁贴帖",
        ["ting"] = "听停厅庭挺艇",
        ["tong"] = "同通统痛童铜筒",
        ["tou"] = "头投透偷",
        ["tu"] = "土图突途涂徒屠兔吐",
        ["tuan"] = "团",
        ["tui"] = "推退腿颓",
        ["tun"] = "吞屯",
        ["tuo"] = "托脱拖妥拓陀",

        // W
        ["wa"] = "挖瓦娃哇蛙",
        ["wai"] = "外歪",
        ["wan"] = "万完晚玩湾弯碗顽挽",
        ["wang"] = "王望往网忘亡旺汪",
        ["wei"] = "为位委维微未卫围危伟威味唯违慰尾伪",
        ["wen"] = "文问闻温稳纹吻",
        ["weng"] = "翁",
        ["wo"] = "我握卧窝沃",
        ["wu"] = "无五物务武午舞误恶悟屋吴污雾巫",

        // X
        ["xi"] = "西系息喜细习希吸戏洗席惜稀锡夕悉膝",
        ["xia"] = "下夏吓峡狭霞瞎虾",
        ["xian"] = "现先线限县显险鲜闲献仙贤衔弦",
        ["xiang"] = "想向相像象项香乡享响祥箱",
        ["xiao"] = "小笑校消效销晓萧肖宵",
        ["xie"] = "写些协谢鞋斜泄卸屑",
        ["xin"] = "心新信辛欣薪",
        ["xing"] = "行性形兴星型醒幸姓刑",
        ["xiong"] = "兄雄胸凶熊",
        ["xiu"] = "修休秀袖绣羞朽",
        ["xu"] = "需许续序须虚徐蓄叙",
        ["xuan"] = "选宣旋悬玄轩",
        ["xue"] = "学雪血削穴",
        ["xun"] = "寻讯训迅循巡旬熏",

        // Y
        ["ya"] = "压亚雅牙呀押鸭崖芽",
        ["yan"] = "言研严演眼验沿烟炎盐颜延岩燕厌宴",
        ["yang"] = "样阳养央洋扬羊氧仰",
        ["yao"] = "要药摇遥腰邀耀咬妖",
        ["ye"] = "也业夜叶爷野页液",
        ["yi"] = "一以已意议义易医艺益移依仪异亿亦遗疑衣宜译抑译",
        ["yin"] = "因音引阴银印饮隐姻",
        ["ying"] = "应影英营迎映硬赢盈鹰",
        ["yo"] = "哟",
        ["yong"] = "用永勇拥泳涌庸咏",
        ["you"] = "有又由友优游油右幼邮忧诱犹幽",
        ["yu"] = "于与语育余玉遇预雨鱼欲愈宇羽域狱御誉喻愚",
        ["yuan"] = "元原员院远愿源园缘圆援冤",
        ["yue"] = "月约越乐跃阅岳粤",
        ["yun"] = "运云允韵孕匀蕴",

        // Z
        ["za"] = "杂砸扎",
        ["zai"] = "在再载灾栽宰",
        ["zan"] = "赞暂咱",
        ["zang"] = "藏脏葬",
        ["zao"] = "造早遭燥噪澡灶枣",
        ["ze"] = "则责择泽",
        ["zei"] = "贼",
        ["zen"] = "怎",
        ["zeng"] = "增曾赠",
        ["zha"] = "炸扎查渣闸",
        ["zhai"] = "摘债宅窄斋",
        ["zhan"] = "战展站占斩暂粘盏",
        ["zhang"] = "长张章涨掌账障丈",
        ["zhao"] = "找照招召赵兆昭罩",
        ["zhe"] = "这者着折哲遮蔗",
        ["zhen"] = "真阵镇震针珍诊振侦",
        ["zheng"] = "正政整证争征郑症挣",
        ["zhi"] = "之只知至制直治指志值质智职支止纸织置执致枝脂旨",
        ["zhong"] = "中重种众终钟忠肿",
        ["zhou"] = "周洲州轴宙舟皱昼",
        ["zhu"] = "主住注助著筑柱逐祝诸珠竹猪驻铸",
        ["zhua"] = "抓爪",
        ["zhuan"] = "转专传赚砖撰",
        ["zhuang"] = "装状庄壮撞桩",
        ["zhui"] = "追坠缀",
        ["zhun"] = "准",
        ["zhuo"] = "桌捉卓着琢",
        ["zi"] = "子自字资紫滋姿仔",
        ["zong"] = "总宗综纵踪棕",
        ["zou"] = "走奏",
        ["zu"] = "组足族祖阻租卒",
        ["zuan"] = "钻",
        ["zui"] = "最罪嘴醉",
        ["zun"] = "尊遵",
        ["zuo"] = "做作坐座左昨佐",
    };

    // Hán-Việt → Chinese characters (Sino-Vietnamese without tone marks)
    private static readonly Dictionary<string, string> HanVietMap = new(StringComparer.OrdinalIgnoreCase)
    {
        // A
        ["an"] = "安恩案按", ["am"] = "音陰暗庵",
        ["anh"] = "英影映櫻",

        // B
        ["ba"] = "波巴霸伯", ["bac"] = "北博薄白", ["bach"] = "白百伯柏",
        ["ban"] = "般本板半伴", ["bang"] = "邦冰朋榜", ["bao"] = "寶報保包暴",
        ["bat"] = "不八筆拔", ["bi"] = "悲彼秘比卑", ["bien"] = "變邊遍辯編",
        ["binh"] = "平兵病瓶明", ["bo"] = "菩步部補布", ["boi"] = "倍背貝輩",
        ["bon"] = "本",

        // C
        ["ca"] = "迦歌家哥", ["cac"] = "各閣覺角", ["cai"] = "改蓋該界",
        ["cam"] = "感甘禁琴敢", ["can"] = "根近勤乾謹", ["canh"] = "景境警更庚",
        ["cao"] = "高告稿", ["cat"] = "吉割葛", ["chan"] = "真珍震鎮",
        ["chanh"] = "正政整", ["chat"] = "質實", ["chau"] = "珠洲州周朱",
        ["che"] = "制製", ["chi"] = "智志至之指止支紙", ["chien"] = "戰",
        ["chinh"] = "正政整征", ["chu"] = "主諸朱珠注書", ["chung"] = "眾終中種鐘",
        ["chuyen"] = "轉專傳", ["co"] = "古故機孤固", ["cong"] = "功公工共恭貢",
        ["cu"] = "居具舉句巨", ["cuc"] = "極局菊", ["cuu"] = "九久救究舊",

        // D
        ["da"] = "陀多夜也野", ["dac"] = "得德特", ["dai"] = "大代待帶臺",
        ["dam"] = "談淡潭擔", ["dan"] = "民丹單彈", ["dang"] = "登燈等黨當",
        ["dao"] = "道導島刀到", ["dat"] = "達", ["de"] = "帝弟第提題",
        ["di"] = "彌移遺夷異", ["dia"] = "地", ["dien"] = "電典殿演田",
        ["dieu"] = "妙調條", ["dinh"] = "定頂訂庭丁", ["do"] = "度都圖渡徒",
        ["doc"] = "獨讀毒督", ["doi"] = "對隊代", ["dong"] = "東動同冬洞童",
        ["duc"] = "德育欲慾", ["dung"] = "用容勇庸", ["duoc"] = "藥若約",
        ["duong"] = "陽養揚洋堂", ["duy"] = "維唯惟", ["duyen"] = "緣延",

        // G
        ["gia"] = "家加假架價嘉", ["giai"] = "解界戒皆階", ["giam"] = "監減鑒",
        ["gian"] = "間簡諫", ["giang"] = "江講降", ["giao"] = "教交覺",
        ["gioi"] = "戒界",

        // H
        ["ha"] = "河下夏賀霞", ["hai"] = "海害孩", ["han"] = "漢寒限恨翰",
        ["hanh"] = "行幸杏", ["hao"] = "好豪浩毫號", ["hau"] = "後厚候侯",
        ["he"] = "系係", ["hien"] = "現賢顯獻軒", ["hiep"] = "協俠合",
        ["hieu"] = "孝曉效", ["hinh"] = "形刑", ["hoa"] = "華花和化火畫話",
        ["hoac"] = "惑或獲", ["hoan"] = "歡還完環換", ["hoang"] = "黃皇廣荒晃",
        ["hoc"] = "學", ["hoi"] = "會回迴悔", ["hon"] = "魂婚昏",
        ["hong"] = "紅洪鴻弘宏", ["hop"] = "合", ["hu"] = "虛",
        ["hue"] = "慧惠", ["hung"] = "興雄熊鴻", ["huong"] = "香向鄉享響",
        ["huu"] = "有友右祐", ["hy"] = "喜希熙稀",

        // K
        ["ke"] = "計繼偈", ["ket"] = "結潔", ["kha"] = "可", ["khai"] = "開凱",
        ["khang"] = "康抗", ["khanh"] = "慶卿", ["khi"] = "氣器棄起",
        ["kho"] = "苦庫", ["khoa"] = "科課", ["khoi"] = "起開", ["khong"] = "空孔恐控",
        ["khu"] = "區驅", ["kien"] = "見建堅件", ["kiet"] = "傑潔竭",
        ["kim"] = "金今", ["kinh"] = "經敬京境鏡景", ["ky"] = "奇記紀期己",

        // L
        ["la"] = "羅", ["lac"] = "樂落絡洛", ["lai"] = "來賴", ["lam"] = "林臨藍覽",
        ["lan"] = "蘭鄰麟", ["lang"] = "朗浪陵", ["lao"] = "老勞牢",
        ["lap"] = "立", ["le"] = "禮例麗", ["lien"] = "蓮連聯練",
        ["liet"] = "烈列", ["linh"] = "靈領令嶺齡", ["loc"] = "祿鹿陸錄",
        ["loi"] = "利雷", ["long"] = "龍隆", ["luan"] = "輪論倫",
        ["luat"] = "律", ["luc"] = "力六陸綠錄", ["luong"] = "量良涼梁糧",
        ["luu"] = "流留劉柳", ["ly"] = "理離李里履",

        // M
        ["ma"] = "魔馬摩碼", ["mac"] = "莫默墨幕", ["mai"] = "梅買賣邁",
        ["man"] = "滿慢曼", ["mang"] = "命網茫", ["mat"] = "蜜密末滅",
        ["mau"] = "母茂", ["me"] = "迷", ["menh"] = "命", ["mien"] = "免綿眠緬",
        ["minh"] = "明名命銘鳴", ["mo"] = "模慕墓莫", ["moc"] = "木目牧",
        ["mon"] = "門", ["mong"] = "夢蒙", ["muu"] = "謀", ["my"] = "美微米",

        // N
        ["na"] = "那", ["nam"] = "南男", ["nan"] = "難", ["nang"] = "能",
        ["nga"] = "我俄峨", ["ngai"] = "礙艾", ["ngan"] = "銀岸眼言",
        ["nghi"] = "儀疑宜議毅", ["nghia"] = "義", ["nghiep"] = "業",
        ["ngo"] = "悟吾吳午五", ["ngoc"] = "玉", ["ngon"] = "言",
        ["ngu"] = "語五御魚愚", ["nguyen"] = "願原源元園",
        ["nguyet"] = "月", ["nha"] = "若雅牙芽", ["nhan"] = "人仁忍因眼",
        ["nhap"] = "入", ["nhat"] = "一日", ["nhi"] = "二耳兒而",
        ["nhiem"] = "染任", ["nhien"] = "然燃", ["nhiet"] = "熱",
        ["nhu"] = "如柔儒", ["nhuc"] = "肉辱", ["niem"] = "念",
        ["nien"] = "年", ["niet"] = "涅", ["ninh"] = "寧",
        ["no"] = "怒努奴", ["noi"] = "內", ["nong"] = "農濃",
        ["nu"] = "女",

        // O
        ["o"] = "烏惡",
        ["oan"] = "怨冤",
        ["on"] = "溫穩",

        // P
        ["phai"] = "派", ["pham"] = "凡品犯範", ["phan"] = "分反煩番繁",
        ["phap"] = "法", ["phat"] = "佛發罰", ["phi"] = "非飛費",
        ["phien"] = "煩遍片", ["pho"] = "普譜鋪", ["phong"] = "風封豐峰鳳",
        ["phu"] = "富父夫福扶府", ["phuc"] = "福復服覆",
        ["phung"] = "鳳奉逢", ["phuoc"] = "福", ["phuong"] = "方芳房訪",

        // Q
        ["qua"] = "果過寡", ["quan"] = "觀官關軍君群", ["quang"] = "光廣",
        ["quy"] = "歸貴規鬼龜", ["quyen"] = "權卷勸", ["quyet"] = "決訣絕",
        ["quoc"] = "國",

        // S
        ["sac"] = "色敕", ["sam"] = "懺森參", ["san"] = "產山散",
        ["sang"] = "創爽", ["sat"] = "殺察剎", ["si"] = "士癡思",
        ["sinh"] = "生性", ["so"] = "所數初疏", ["son"] = "山",
        ["song"] = "雙", ["su"] = "師事史使司", ["suc"] = "蓄力",
        ["sung"] = "崇寵", ["suy"] = "推衰",

        // T
        ["ta"] = "邪謝左寫", ["tac"] = "作則", ["tai"] = "才財在再災載",
        ["tam"] = "心三尋", ["tan"] = "新進散盡", ["tang"] = "僧增藏贈",
        ["tao"] = "造早操", ["tap"] = "習集雜", ["tat"] = "薩必悉",
        ["tay"] = "西洗", ["te"] = "濟祭細齊", ["tha"] = "他",
        ["thach"] = "石碩", ["thai"] = "太泰態胎", ["tham"] = "貪深參探",
        ["than"] = "身神親臣晨慎", ["thang"] = "勝升",
        ["thanh"] = "聖清成城青聲誠", ["thao"] = "草討", ["thap"] = "十塔濕",
        ["that"] = "實七失室", ["the"] = "世體勢誓替",
        ["thi"] = "詩市時視施示", ["thich"] = "釋適", ["thien"] = "天善禪千",
        ["thiet"] = "設切鐵", ["thieu"] = "少紹", ["thinh"] = "盛聽請",
        ["tho"] = "壽土受書", ["thoi"] = "時退", ["thong"] = "通統痛",
        ["thu"] = "書秋手守首收受", ["thua"] = "承乘", ["thuan"] = "順純",
        ["thuat"] = "術述", ["thuc"] = "實識熟式", ["thuy"] = "水始瑞垂",
        ["thuyen"] = "船禪", ["thuyet"] = "說", ["tich"] = "寂積跡昔",
        ["tien"] = "先仙前錢進", ["tiet"] = "節切", ["tieu"] = "小笑消蕭",
        ["tin"] = "信", ["tinh"] = "淨靜性精情星醒", ["to"] = "祖素蘇訴",
        ["toa"] = "座坐", ["toan"] = "全算", ["toc"] = "族速俗",
        ["toi"] = "最罪", ["ton"] = "尊存損孫", ["tong"] = "宗總從送宋",
        ["tra"] = "茶查", ["trach"] = "責擇宅澤", ["trai"] = "齋債",
        ["tram"] = "沉", ["tran"] = "塵陳珍鎮陣", ["trang"] = "莊壯狀裝",
        ["tri"] = "智知持治致置", ["trieu"] = "朝潮兆趙", ["trinh"] = "程呈貞鄭",
        ["trong"] = "重仲", ["tru"] = "住柱駐除儲", ["truc"] = "竹直築",
        ["trung"] = "中忠重", ["truyen"] = "傳",
        ["tu"] = "慈自修四子死思字私", ["tuan"] = "遵巡旬俊", ["tuc"] = "續俗足即息",
        ["tue"] = "慧歲", ["tung"] = "誦松從頌", ["tuong"] = "相像象想祥將",
        ["tuy"] = "隨雖醉", ["tuyen"] = "宣泉選旋", ["tuyet"] = "絕雪",
        ["ty"] = "比悲",

        // U
        ["u"] = "於幽", ["uoc"] = "約", ["uu"] = "優憂",

        // V
        ["van"] = "雲文萬聞問運", ["vat"] = "物", ["vi"] = "為微位味唯圍威",
        ["vien"] = "圓遠院員園緣", ["viet"] = "越曰", ["vinh"] = "永榮詠",
        ["vo"] = "無武", ["vong"] = "望忘妄亡網", ["vu"] = "武舞雨宇羽",
        ["vung"] = "王旺",

        // X
        ["xa"] = "捨社車舍奢",
        ["xuan"] = "春",
        ["xuat"] = "出",

        // Y
        ["y"] = "意醫衣依義",
    };

    /// <summary>
    /// Wrapping the build in Lazy defers it until the first HanziToPinyin call. The default
    /// Lazy&lt;T&gt; mode also makes concurrent first calls build the map only once.
    /// </summary>
    private static readonly Lazy<Dictionary<char, string>> ReversePinyin = new(() => BuildReversePinyinMap());

    private static Dictionary<char, string> BuildReversePinyinMap()
    {
        // Keys are single chars, matching the per-char lookup in HanziToPinyin.
        var map = new Dictionary<char, string>();
        foreach (var (pinyin, chars) in PinyinSyllables)
        {
            foreach (char c in chars)
            {
                // TryAdd keeps the first reading seen for a character. 还, listed under both "hai"
                // and "huan", therefore maps to whichever of those keys is enumerated first.
                map.TryAdd(c, pinyin);
                // Also index the traditional version
                var traditional = ChineseConverter.ToTraditional(c.ToString())[0];
                // The first char of the traditional form is also indexed, so traditional text
                // converts too. When the traditional form is the same character, or is already
                // present, TryAdd leaves the existing entry in place.
                map.TryAdd(traditional, pinyin);
            }
        }
        return map;
    }

    /// <summary>
    /// Built lazily on first use of HanziToHanViet, in the same way as the Pinyin reverse map.
    /// </summary>
    private static readonly Lazy<Dictionary<char, string>> ReverseHanViet = new(() => BuildReverseHanVietMap());

    private static Dictionary<char, string> BuildReverseHanVietMap()
    {
        var map = new Dictionary<char, string>();
        foreach (var (hanviet, chars) in HanVietMap)
        {
            foreach (char c in chars)
            {
                // The first Hán-Việt reading enumerated for a character wins, and later ones are
                // ignored. 福, for example, appears under "phu", "phuc" and "phuoc".
                map.TryAdd(c, hanviet);
                // The table stores traditional characters, so the first char of each one's
                // simplified form is also added. This lets simplified input find the same reading.
                var simplified = ChineseConverter.ToSimplified(c.ToString())[0];
                map.TryAdd(simplified, hanviet);
            }
        }
        // The finished map is only read after construction, by HanziToHanViet through
        // ReverseHanViet.Value.
        return map;
    }
}
