/*
 * Holds a fixed list of countries for payments. Each country has an API name, German, Polish and
 * Korean display names, an EU flag, a currency and a list of language codes, and the static
 * constructor builds them once into the shared AllCountries list. Lookups scan that list from
 * start to end: by language code, by any display name, or by API name, and some fall back to the
 * U.S.A entry when nothing matches. SortByLanguage reorders the shared list in place by the
 * localized display text, and FillDropDown relies on that order so that each dropdown option index
 * equals the country's index in AllCountries. Equals, GetHashCode and the == and != operators
 * treat two instances as the same country when their ApiName strings match, so a country parsed
 * from JSON compares equal to the list entry with that API name.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LitJson;
using static ObdaRo.Purchases;

namespace ObdaRo
{
    /// <summary>
    /// Every property has a private setter, so after construction the only changeable part of an
    /// instance is the Languages list object, which is exposed by reference.
    /// </summary>
    public class PaymentCountry
    {
        /// <summary>
        /// Key of the fallback country. FromLangCode and FromName compare ApiName against it with
        /// ordinal ==, so it must match the list entry character for character; the U.S.A entry in
        /// the static list is built from this same constant, which keeps the two in step.
        /// </summary>
        private const string USA_API_NAME = "U.S.A";

        /// <summary>
        /// Identity of the country: Equals, GetHashCode and both operators compare only this
        /// string, and FromAPINameNoFallback matches it ignoring case. It also serves as the
        /// English display name through Name_en_US.
        /// </summary>
        public string ApiName { get; private set; }

        // english == APIName right now
        public string Name_en_US => ApiName;

        /// <summary>
        /// Display names that UiText returns for de-DE, pl-PL and ko-KR. The JSON constructor
        /// substitutes ApiName when the Polish or Korean key is missing, but gives the German name
        /// no such default.
        /// </summary>
        public string Name_de_DE { get; private set; }
        public string Name_pl_PL { get; private set; }
        public string Name_ko_KR { get; private set; }
        /// <summary>
        /// Set only for entries in the EU block of the static list. Several non-EU entries, such as
        /// Andorra or Switzerland, still use EUR, so IsEU and Currency must be read separately.
        /// </summary>
        public bool IsEU { get; private set; }
        /// <summary>
        /// Defaults to USD when the constructor argument or the JSON key is omitted.
        /// </summary>
        public Currency Currency { get; private set; }
        /// <summary>
        /// Language or locale codes, either bare like "de" or regional like "de-DE", which
        /// FromLangCode matches ignoring case. The list is never null after construction and is
        /// empty for entries built without one; such countries can never be found by language.
        /// </summary>
        public List<string> Languages { get; private set; }
        /// <summary>
        /// Shared, mutable list filled by the static constructor. Its order is not fixed:
        /// SortByLanguage sorts it in place, and every lookup returns the first match in whatever
        /// order the list has at that moment.
        /// </summary>
        public static List<PaymentCountry> AllCountries;
        public static string AllCountriesDT = "2022-08-23";

        /// <summary>
        /// Runs once, before the type is first used, so AllCountries is populated before any lookup
        /// or FillDropDown call.
        /// </summary>
        static PaymentCountry()
        {
            // The initial order is the EU block followed by all other entries. Entries given only
            // four names take the defaults: not EU, USD and an empty language list. For example,
            // Afghanistan ends up as USD with no codes, so FromLangCode can never pick it.
            AllCountries = new List<PaymentCountry>
            {
                // EU countries
                new PaymentCountry("Belgium", "Belgien", "Belgia", "벨기에", true, Currency.EUR, new List<string> { "fr-BE", "nl-BE", "wa" }),
                new PaymentCountry("Bulgaria", "Bulgarien", "Bułgaria", "불가리아", true, Currency.EUR, new List<string> { "bg", "gb-BG" }),
                new PaymentCountry("Denmark", "Dänemark", "Dania", "덴마크", true, Currency.EUR, new List<string> { "da", "da-DK", "fo", "fo-FO" }),
                new PaymentCountry("Germany", "Deutschland", "Niemcy", "독일", true, Currency.EUR, new List<string> { "de", "de-DE", "fy", "hsb", "sb", "vo", "tlh", "eo" }),
                new PaymentCountry("Estonia", "Estland", "Estonia", "에스토니아", true, Currency.EUR, new List<string> { "et", "et-EE" }),
                new PaymentCountry("Finland", "Finnland", "Finlandia", "핀란드", true, Currency.EUR, new List<string> { "fi", "fi-FI", "sv-FI" }),
                new PaymentCountry("France", "Frankreich", "Francja ", "프랑스", true, Currency.EUR, new List<string> { "br", "co", "fr", "fr-FR" }),
                new PaymentCountry("Greece", "Griechenland", "Grecja", "그리스", true, Currency.EUR, new List<string> { "el", "el-GR" }),
                new PaymentCountry("Ireland", "Irland", "Irlandia", "아일랜드", true, Currency.EUR, new List<string> { "en-IE", "ga", "gd-IE" }),
                new PaymentCountry("Italy", "Italien", "Włochy", "이탈리아", true, Currency.EUR, new List<string> { "fur", "it", "it-IT", "sc" }),
                new PaymentCountry("Croatia", "Kroatien", "Chorwacja", "크로아티아", true, Currency.EUR, new List<string> { "hr" }),
                new PaymentCountry("Latvia", "Lettland", "Łotwa", "라트비아", true, Currency.EUR, new List<string> { "lv", "lv-LV" }),
                new PaymentCountry("Lithuania", "Litauen", "Litwa", "리투아니아", true, Currency.EUR, new List<string> { "lt", "lt-LT" }),
                new PaymentCountry("Luxembourg", "Luxemburg", "Luksemburg", "룩셈부르크", true, Currency.EUR, new List<string> { "de-LU", "fr-LU", "lb" }),
                new PaymentCountry("Malta", "Malta", "Malta", "몰타", true, Currency.EUR, new List<string> { "mt" }),
                new PaymentCountry("Netherlands", "Niederlande", "Niderlandy", "네덜란드", true, Currency.EUR, new List<string> { "nl" }),
                new PaymentCountry("Austria", "Österreich", "Austria", "오스트리아", true, Currency.EUR, new List<string> { "de-AT" }),
                new PaymentCountry("Poland", "Polen", "Polska", "폴란드", true, Currency.EUR, new List<string> { "pl", "pl-PL" }),
                new PaymentCountry("Portugal", "Portugal", "Portugalia", "포르투갈", true, Currency.EUR, new List<string> { "pt" }),
                new PaymentCountry("Romania", "Rumänien", "Rumunia", "루마니아", true, Currency.EUR, new List<string> { "ro", "ro-RO" }),
                new PaymentCountry("Sweden", "Schweden", "Szwecja", "스웨덴", true, Currency.EUR, new List<string> { "sv", "sv-SE", "sv-SV", "sz" }),
                new PaymentCountry("Slovakia", "Slowakei", "Słowacja", "슬로바키아", true, Currency.EUR, new List<string> { "sk", "sk-SK" }),
                new PaymentCountry("Slovenia", "Slowenien", "Słowenia", "슬로베니아", true, Currency.EUR, new List<string> { "sl", "sl-SI" }),
                new PaymentCountry("Spain", "Spanien", "Hiszpania", "스페인", true, Currency.EUR, new List<string> { "ast", "ca", "ca-ES", "es", "es-ES", "eu", "eu-ES", "gl", "oc" }),
                new PaymentCountry("Czech Republic", "Tschechien", "Czechy", "체코", true, Currency.EUR, new List<string> { "cs", "cs-CZ" }),
                new PaymentCountry("Hungary", "Ungarn", "Węgry", "헝가리", true, Currency.EUR, new List<string> { "hu", "hu-HU" }),
                new PaymentCountry("Cyprus", "Zypern", "Cypr", "키프로스", true, Currency.EUR),

                // all other countries
                new PaymentCountry("Afghanistan", "Afghanistan", "Afganistan", "아프가니스탄"),
                new PaymentCountry("Aland Islands", "Alandinseln", "Aland Islands", "올란드 제도"),
                new PaymentCountry("Albania", "Albanien", "Albania", "알바니아", false, Currency.USD, new List<string> { "sq" }),
                new PaymentCountry("Algeria", "Algerien", "Algieria", "알제리", false, Currency.USD, new List<string> { "ar-DZ" }),
                new PaymentCountry("American Samoa", "Amerikanisch-Samoa", "Samoa Amerykańskie", "아메리칸사모아"),
                new PaymentCountry("Andorra", "Andorra", "Andora", "안도라", false, Currency.EUR),
                new PaymentCountry("Angola", "Angola", "Angola", "앙골라"),
                new PaymentCountry("Anguilla", "Anguilla", "Anguilla", "앵귈라"),
                new PaymentCountry("Antarctica", "Antarktis", "Antarktyda", "남극 대륙"),
                new PaymentCountry("Antigua and Barbuda", "Antigua und Barbuda", "Antigua i Barbuda", "앤티가바부다"),
                new PaymentCountry("Argentina", "Argentinien", "Argentyna", "아르헨티나", false, Currency.USD, new List<string> { "es-AR" }),
                new PaymentCountry("Armenia", "Armenien", "Armenia", "아르메니아", false, Currency.USD, new List<string> { "hy" }),
                new PaymentCountry("Aruba", "Aruba", "Aruba", "아루바"),
                new PaymentCountry("Australia", "Australien", "Australia", "호주", false, Currency.USD, new List<string> { "en-AU" }),
                new PaymentCountry("Azerbaijan", "Aserbaidschan", "Azerbejdżan", "아제르바이잔", false, Currency.USD, new List<string> { "az" }),
                new PaymentCountry("Bahamas", "Bahamas", "Bahamy", "바하마"),
                new PaymentCountry("Bahrain", "Bahrain", "Bahrajn", "바레인", false, Currency.USD, new List<string> { "ar-BH" }),
                new PaymentCountry("Bangladesh", "Bangladesch", "Bangladesz", "방글라데시", false, Currency.USD, new List<string> { "bn" }),
                new PaymentCountry("Barbados", "Barbados", "Barbados", "바베이도스"),
                new PaymentCountry("Belarus", "Weißrussland", "Białoruś", "벨라루스", false, Currency.USD, new List<string> { "be", "be-BY" }),
                new PaymentCountry("Belize", "Belize", "Belize", "벨리즈", false, Currency.USD, new List<string> { "en-BZ" }),
                new PaymentCountry("Benin", "Benin", "Benin", "베냉"),
                new PaymentCountry("Bermuda", "Bermudas", "Bermudy", "버뮤다"),
                new PaymentCountry("Bhutan", "Bhutan", "Bhutan", "부탄"),
                new PaymentCountry("Bolivia", "Bolivien", "Boliwia", "볼리비아", false, Currency.USD, new List<string> { "es-BO" }),
                new PaymentCountry("Bosnia and Herzegovina", "Bosnien-Herzegowina", "Bośnia i Hercegowina", "보스니아 헤르체고비나", false, Currency.USD, new List<string> { "bs" }),
                new PaymentCountry("Botswana", "Botsuana", "Botswana", "보츠와나", false, Currency.USD, new List<string> { "tn" }),
                new PaymentCountry("Bouvet Island", "Bouvetinsel", "Wyspa Bouveta", "부베섬"),
                new PaymentCountry("Brazil", "Brasilien", "Brazylia", "브라질", false, Currency.USD, new List<string> { "pt-BR" }),
                new PaymentCountry("Brunei", "Brunei Darussalam", "Brunei Darussalam", "브루나이"),
                new PaymentCountry("BurkinaFaso", "Burkina Faso", "Burkina Faso", "부르키나파소"),
                new PaymentCountry("Burundi", "Burundi", "Burundi", "부룬디"),
                new PaymentCountry("Cambodia", "Kambodscha", "Kambodża", "캄보디아", false, Currency.USD, new List<string> { "km" }),
                new PaymentCountry("Cameroon", "Kamerun", "Kamerun", "카메룬"),
                new PaymentCountry("Canada", "Kanada", "Kanada", "캐나다", false, Currency.USD, new List<string> { "cr", "en-CA", "fr-CA", "iu" }),
                new PaymentCountry("Cape Verde", "Kap Verde", "Zielony Przylądek", "카보베르데"),
                new PaymentCountry("Cayman Islands", "Kaimaninseln", "Kajmany", "케이맨 제도"),
                new PaymentCountry("Central African Republic", "Zentralafrikanische Republik", "Rep.Środkowoafryańska", "중앙아프리카 공화국", false, Currency.USD, new List<string> { "sg" }),
                new PaymentCountry("Chad", "Tschad", "Czad", "차드"),
                new PaymentCountry("Chile", "Chile", "Chile", "칠레", false, Currency.USD, new List<string> { "es-CL" }),
                new PaymentCountry("China", "China", "Chiny", "중국", false, Currency.USD, new List<string> { "zh", "zh-CHS", "zh-CN" }),
                new PaymentCountry("Christmas Island", "Weihnachtsinsel", "Wyspa Bożego Narodzenia", "크리스마스 섬"),
                new PaymentCountry("Cocos Islands", "Kokosinseln", "Wyspy Kokosowe (Keelinga)", "코코스 제도"),
                new PaymentCountry("Colombia", "Kolumbien", "Kolumbia", "콜롬비아", false, Currency.USD, new List<string> { "es-CO" }),
                new PaymentCountry("Comoros", "Komoren", "Komory", "코모로"),
                new PaymentCountry("Congo", "Kongo", "Kongo", "콩고 민주 공화국"),
                new PaymentCountry("Cook Islands", "Cookinseln", "Wyspy Cooka", "쿡 제도"),
                new PaymentCountry("Costa Rica", "Costa Rica", "Kostaryka", "코스타리카", false, Currency.USD, new List<string> { "es-CR" }),
                new PaymentCountry("Cuba", "Kuba", "Kuba", "쿠바"),
                new PaymentCountry("Curacao", "Curacao", "Curaçao", "퀴라소"),
                new PaymentCountry("Djibouti", "Dschibuti", "Dżibuti", "지부티"),
                new PaymentCountry("Dominica", "Dominica", "Dominika", "도미니카"),
                new PaymentCountry("Dominican Republic", "Dominikanische Republik", "Dominikana", "도미니카 공화국", false, Currency.USD, new List<string> { "es-DO" }),
                new PaymentCountry("Ecuador", "Ecuador", "Ekwador", "에콰도르", false, Currency.USD, new List<string> { "es-EC" }),
                new PaymentCountry("Egypt", "Ägypten", "Egipt", "이집트", false, Currency.USD, new List<string> { "ar", "ar-EG" }),
                new PaymentCountry("El Salvador", "El Salvador", "Salwador", "엘살바도르", false, Currency.USD, new List<string> { "es-SV" }),
                new PaymentCountry("Equatorial Guinea", "Äquatorialguinea", "Gwinea Równikowa", "적도 기니"),
                new PaymentCountry("Eritrea", "Eritrea", "Erytrea", "에리트레아", false, Currency.USD, new List<string> { "tig" }),
                new PaymentCountry("Ethiopia", "Äthiopien", "Etiopia", "에티오피아", false, Currency.USD, new List<string> { "om" }),
                new PaymentCountry("Falkland Islands", "Falklandinseln", "Falklandy", "포클랜드 제도"),
                new PaymentCountry("Faroe Islands", "Färöer", "Wyspy Owcze", "페로 제도"),
                new PaymentCountry("Fiji", "Fidschi", "Fidżi Republika", "피지", false, Currency.USD, new List<string> { "fj" }),
                new PaymentCountry("French Guiana", "Französisch-Guayana", "Gujana Francuska", "프랑스령 기아나"),
                new PaymentCountry("French Polynesia", "Französisch-Polynesien", "Polinezja Francuska", "프랑스 령 폴리네시아의"),
                new PaymentCountry("French Southern Territories", "Französische Süd- und Antarktisgebiete", "Francuskie Terytorium Południowe", "프랑스 남부 지역"),
                new PaymentCountry("Gabon", "Gabun", "Gabon", "가봉"),
                new PaymentCountry("Gambia", "Gambia", "Gambia", "감비아"),
                new PaymentCountry("Georgia", "Georgien", "Gruzja", "그루지아", false, Currency.USD, new List<string> { "ka" }),
                new PaymentCountry("Ghana", "Ghana", "Ghana", "가나"),
                new PaymentCountry("Gibraltar", "Gibraltar", "Gibraltar", "지브롤터"),
                new PaymentCountry("Greenland", "Grönland", "Grenlandia", "그린란드"),
                new PaymentCountry("Grenada", "Grenada", "Grenada", "그레나다"),
                new PaymentCountry("Guadeloupe", "Guadeloupe", "Gwadelupa", "과들루프"),
                new PaymentCountry("Guam", "Guam", "Guam", "괌", false, Currency.USD, new List<string> { "ch" }),
                new PaymentCountry("Guatemala", "Guatemala", "Gwatemala", "과테말라", false, Currency.USD, new List<string> { "es-GT" }),
                new PaymentCountry("Guernsey", "Guernsey", "Guernsey", "건지"),
                new PaymentCountry("Guinea", "Guinea", "Gwinea", "기니"),
                new PaymentCountry("Guinea-Bissau", "Guinea-Bissau", "Gwinea-Bissau", "기니비사우"),
                new PaymentCountry("Guyana", "Guyana", "Gujana", "가이아나"),
                new PaymentCountry("Haiti", "Haiti", "Haiti", "아이티", false, Currency.USD, new List<string> { "ht" }),
                new PaymentCountry("Heard Island and McDonald Islands", "Heard und McDonaldinseln", "Wyspy Heard i McDonald", "허드섬과 맥도날드 제도"),
                new PaymentCountry("Honduras", "Honduras", "Honduras", "온두라스", false, Currency.USD, new List<string> { "es-HN" }),
                new PaymentCountry("Hong Kong", "Hongkong", "Hongkong", "홍콩", false, Currency.USD, new List<string> { "zh-HK" }),
                new PaymentCountry("Iceland", "Island", "Islandia", "아이슬란드", false, Currency.USD, new List<string> { "is", "is-IS" }),
                new PaymentCountry("India", "Indien", "Indie", "인도", false, Currency.USD, new List<string> { "as", "gu", "hi", "kn", "ks", "ml", "mr", "or", "pa", "pa-IN", "sa", "te" }),
                new PaymentCountry("Indonesia", "Indonesien", "Indonezja", "인도네시아", false, Currency.USD, new List<string> { "id", "id-ID" }),
                new PaymentCountry("Iran", "Iran", "Iran", "이란", false, Currency.USD, new List<string> { "fa", "fa-IR" }),
                new PaymentCountry("Iraq", "Irak", "Irak", "이라크", false, Currency.USD, new List<string> { "ar-IQ" }),
                new PaymentCountry("Isle of Man", "Isle of Man", "Isle of Man", "맨 섬"),
                new PaymentCountry("Israel", "Israel", "Izrael", "이스라엘", false, Currency.USD, new List<string> { "he", "he-IL", "ji", "yi" }),
                new PaymentCountry("Ivory Coast", "Elfenbeinküste", "Ivory Coast", "아이보리 해안"),
                new PaymentCountry("Jamaica", "Jamaika", "Jamajka", "자메이카", false, Currency.USD, new List<string> { "en-JM" }),
                new PaymentCountry("Japan", "Japan", "Japonia", "일본", false, Currency.USD, new List<string> { "ja", "ja-JP" }),
                new PaymentCountry("Jersey", "Jersey", "Jersey", "저지"),
                new PaymentCountry("Jordan", "Jordanien", "Jordania", "요르단", false, Currency.USD, new List<string> { "ar-JO" }),
                new PaymentCountry("Kazakhstan", "Kasachstan", "Kazachstan", "카자흐스탄", false, Currency.USD, new List<string> { "kk" }),
                new PaymentCountry("Kenya", "Kenia", "Kenia", "케냐"),
                new PaymentCountry("Kiribati", "Kiribati", "Kiribati", "키리바시"),
                new PaymentCountry("Kosova Republic", "Republik Kosovo", "Kosowo", "코소바 공화국", false, Currency.EUR),
                new PaymentCountry("Kuwait", "Kuwait", "Kuwejt", "쿠웨이트", false, Currency.USD, new List<string> { "ar-KW" }),
                new PaymentCountry("Kyrgyzstan", "Kirgisistan", "Kirgistan", "키르기스스탄", false, Currency.USD, new List<string> { "ky" }),
                new PaymentCountry("Laos", "Laos", "Laos", "라오스"),
                new PaymentCountry("Lebanon", "Libanon", "Liban", "레바논", false, Currency.USD, new List<string> { "ar-LB" }),
                new PaymentCountry("Lesotho", "Lesotho", "Lesotho", "레소토"),
                new PaymentCountry("Liberia", "Liberia", "Liberia", "라이베리아"),
                new PaymentCountry("Libya", "Libyen", "Libia", "리비아", false, Currency.USD, new List<string> { "ar-LY" }),
                new PaymentCountry("Liechtenstein", "Liechtenstein", "Liechtenstein", "리히텐슈타인", false, Currency.USD, new List<string> { "de-LI" }),
                new PaymentCountry("Macau", "Macao", "Macau", "마카오"),
                new PaymentCountry("Macedonia", "Nordmazedonien", "Macedonia Północna", "마케도니아 공화국", false, Currency.USD, new List<string> { "mk" }),
                new PaymentCountry("Madagascar", "Madagaskar", "Madagaskar", "마다가스카르"),
                new PaymentCountry("Malawi", "Malawi", "Malawi", "말라위"),
                new PaymentCountry("Malaysia", "Malaysia", "Malezja", "말레시아", false, Currency.USD, new List<string> { "ms" }),
                new PaymentCountry("Maldives", "Malediven", "Malediwy", "몰디브"),
                new PaymentCountry("Mali", "Mali", "Mali", "말리"),
                new PaymentCountry("MarshallIslands", "Marshallinseln", "Wyspy Marshalla", "마샬 군도"),
                new PaymentCountry("Martinique", "Martinique", "Martynika", "마르티니크"),
                new PaymentCountry("Mauritania", "Mauretanien", "Mauretania", "모리타니"),
                new PaymentCountry("Mauritius", "Mauritius", "Mauritius", "모리셔스"),
                new PaymentCountry("Mayotte", "Mayotte", "Majotta", "마요트"),
                new PaymentCountry("Mexico", "Mexiko", "Meksyk", "멕시코", false, Currency.USD, new List<string> { "es-MX" }),
                new PaymentCountry("Micronesia", "Mikronesien", "Mikronezja", "미크로네시아"),
                new PaymentCountry("Moldova", "Republik Moldau", "Mołdawia", "몰도바", false, Currency.USD, new List<string> { "mo", "ro-MO", "ru-MO" }),
                new PaymentCountry("Monaco", "Monaco", "Monako", "모나코", false, Currency.EUR, new List<string> { "fr-MC" }),
                new PaymentCountry("Mongolia", "Mongolei", "Mongolia", "몽골"),
                new PaymentCountry("Montenegro", "Montenegro", "Czarnogóra", "몬테네그로", false, Currency.EUR),
                new PaymentCountry("Montserrat", "Montserrat", "Montserrat", "몬세라트"),
                new PaymentCountry("Morocco", "Marokko", "Maroko", "모로코", false, Currency.USD, new List<string> { "ar-MA" }),
                new PaymentCountry("Mozambique", "Mosambik", "Mozambik", "모잠비크"),
                new PaymentCountry("Myanmar", "Birma (Myanmar)", "Myanmar (Burma)", "미얀마", false, Currency.USD, new List<string> { "my" }),
                new PaymentCountry("Namibia", "Namibia", "Namibia", "나미비아", false, Currency.USD, new List<string> { "ng" }),
                new PaymentCountry("Nauru", "Nauru", "Nauru", "나우루"),
                new PaymentCountry("Nepal", "Nepal", "Nepal", "네팔", false, Currency.USD, new List<string> { "ne" }),
                new PaymentCountry("Netherlands Antilles", "Niederländische Antillen", "Netherlands Antilles", "네덜란드 령 앤 틸리 스"),
                new PaymentCountry("New Caledonia", "Neukaledonien", "Nowa Kaledonia", "뉴 칼레도니아"),
                new PaymentCountry("New Zealand", "Neuseeland", "Nowa Zelandia", "뉴질랜드", false, Currency.USD, new List<string> { "en-NZ", "mi" }),
                new PaymentCountry("Nicaragua", "Nicaragua", "Nikaragua", "니카라과", false, Currency.USD, new List<string> { "es-NI" }),
                new PaymentCountry("Niger", "Niger", "Niger", "니제르"),
                new PaymentCountry("Nigeria", "Nigeria", "Nigeria", "나이지리아"),
                new PaymentCountry("Niue", "Niue", "Niue", "니우에 섬"),
                new PaymentCountry("Norfolk Island", "Norfolkinsel", "Norfolk", "노퍽 섬"),
                new PaymentCountry("North Korea", "Nordkorea", "Koreańska Republika Ludowo-Demokratyczna", "북한", false, Currency.USD, new List<string> { "ko-KP" }),
                new PaymentCountry("Northern Mariana Islands", "Nördliche Marianen-Inseln", "Mariany Północne", "북마리아나 제도"),
                new PaymentCountry("Norway", "Norwegen", "Norwegia", "노르웨이", false, Currency.USD, new List<string> { "nb", "nb-NO", "nn", "no" }),
                new PaymentCountry("Oman", "Oman", "Oman", "오만", false, Currency.USD, new List<string> { "ar-OM" }),
                new PaymentCountry("Pakistan", "Pakistan", "Pakistan", "파키스탄", false, Currency.USD, new List<string> { "pa-PK", "sd", "ur" }),
                new PaymentCountry("Palau", "Palau", "Palau", "팔라우"),
                new PaymentCountry("Palestine", "Palästina", "Palestyny", "팔레스타인"),
                new PaymentCountry("Panama", "Panama", "Panama", "파나마", false, Currency.USD, new List<string> { "es-PA" }),
                new PaymentCountry("Papua New Guinea", "Papua-Neuguinea", "Papua Nowa Gwinea", "파푸아뉴기니"),
                new PaymentCountry("Paraguay", "Paraguay", "Paragwaj", "파라과이", false, Currency.USD, new List<string> { "es-PY" }),
                new PaymentCountry("Peru", "Peru", "Peru", "페루", false, Currency.USD, new List<string> { "es-PE", "qu" }),
                new PaymentCountry("Philippines", "Philippinen", "Filipiny", "필리핀", false, Currency.USD, new List<string> { "en-PH" }),
                new PaymentCountry("Pitcairn", "Pitcairn", "Pitcairn", "핏케언"),
                new PaymentCountry("Puerto Rico", "Puerto Rico", "Włącznie z Portoryko", "푸에르토 리코", false, Currency.USD, new List<string> { "es-PR" }),
                new PaymentCountry("Qatar", "Katar", "Katar", "카타르", false, Currency.USD, new List<string> { "ar-QA" }),
                new PaymentCountry("Russia", "Russland", "Rosja", "러시아", false, Currency.USD, new List<string> { "ce", "cv", "ru", "ru-RU", "tt" }),
                new PaymentCountry("Rwanda", "Ruanda", "Rwanda", "르완다"),
                new PaymentCountry("Saint Kitts and Nevis", "St. Kitts und Nevis", "St.Kitts i Nevis", "세인트키츠네비스"),
                new PaymentCountry("Saint Lucia", "St. Lucia", "St.Lucia", "세인트루시아"),
                new PaymentCountry("Saint Pierre and Miquelon", "St. Pierre und Miquelon", "St. Pierre i Miquelon", "생 피에르 앤 미클롱"),
                new PaymentCountry("Saint Vincent and the Grenadines", "St. Vincent und die Grenadinen", "St.Vincent i Grenadyny", "세인트빈센트그레나딘"),
                new PaymentCountry("Samoa", "Samoa", "Samoa", "사모아"),
                new PaymentCountry("SanMarino", "San Marino", "San Marino", "산 마리노"),
                new PaymentCountry("Saudi Arabia", "Saudi-Arabien", "Arabia Saudyjska", "사우디아라비아", false, Currency.USD, new List<string> { "ar-SA" }),
                new PaymentCountry("Senegal", "Senegal", "Senegal", "세네갈"),
                new PaymentCountry("Serbia", "Serbien", "Serbia", "세르비아", false, Currency.EUR, new List<string> { "sr", "Lt-sr-SP" }),
                new PaymentCountry("Seychelles", "Seychellen", "Seszele", "세이셸"),
                new PaymentCountry("Sierra Leone", "Sierra Leone", "Sierra Leone", "시에라레온"),
                new PaymentCountry("Singapore", "Singapur", "Singapur", "싱가포르", false, Currency.USD, new List<string> { "ta", "zh-SG" }),
                new PaymentCountry("Sint Maarten", "St. Maarten", "Wyspa Sint Maarten", "신트마르턴"),
                new PaymentCountry("Solomon Islands", "Salomoninseln", "Wyspy Salomona", "솔로몬제도"),
                new PaymentCountry("Somalia", "Somalia", "Somalia", "소말리아", false, Currency.USD, new List<string> { "so" }),
                new PaymentCountry("South Africa", "Südafrika", "Południowa Afryka", "남아프리카 공화국", false, Currency.USD, new List<string> { "af", "af-ZA", "en-ZA", "ts", "ve", "xh", "zu" }),
                new PaymentCountry("South Georgia and the South Sandwich Islands", "Südgeorgien und die Südlichen Sandwichinseln", "Południowa Georgia i Południowe Wyspy Sandwich", "사우스조지아 사우스샌드위치 제도"),
                new PaymentCountry("South Korea", "Südkorea", "Republika Korei", "대한민국", false, Currency.USD, new List<string> { "ko", "ko-KR" }),
                new PaymentCountry("SriLanka", "Sri Lanka", "Sri Lanka", "스리랑카", false, Currency.EUR, new List<string> { "si" }),
                new PaymentCountry("Sudan", "Sudan", "Sudan", "남수단"),
                new PaymentCountry("Suriname", "Surinam", "Surinam", "수리남"),
                new PaymentCountry("Svalbard and Jan Mayen", "Svalbard- und Jan-Mayen-Inseln", "Svalbard i Jan Mayen", "스발바르와 얀마옌"),
                new PaymentCountry("Swaziland", "Swasiland", "Suazi", "스와질란드"),
                new PaymentCountry("Switzerland", "Schweiz", "Szwajcaria", "스위스", false, Currency.EUR, new List<string> { "de-CH", "fr-CH", "it-CH", "rm" }),
                new PaymentCountry("Syria", "Syrien", "Syria", "시리아", false, Currency.USD, new List<string> { "ar-SY" }),
                new PaymentCountry("Taiwan", "Taiwan", "Tajwan", "대만", false, Currency.USD, new List<string> { "zh-CHT", "zh-TW" }),
                new PaymentCountry("Tajikistan", "Tadschikistan", "Tadżykistan", "타지키스탄"),
                new PaymentCountry("Tanzania", "Tansania", "Tanzania", "탄자니아", false, Currency.USD, new List<string> { "sw" }),
                new PaymentCountry("Thailand", "Thailand", "Tajlandia", "태국", false, Currency.USD, new List<string> { "th", "th-TH" }),
                new PaymentCountry("Timor Leste", "Timor-Leste", "Wschodni Timor", "동티모르"),
                new PaymentCountry("Togo", "Togo", "Togo", "토고"),
                new PaymentCountry("Tokelau", "Tokelau", "Tokelau", "토켈라우"),
                new PaymentCountry("Tonga", "Tonga", "Tonga", "통가"),
                new PaymentCountry("Trinidad and Tobago", "Trinidad und Tobago", "Trynidad i Tobago", "트리니다드토바고", false, Currency.USD, new List<string> { "en-TT" }),
                new PaymentCountry("Tunisia", "Tunesien", "Tunezja", "튀니지", false, Currency.USD, new List<string> { "ar-TN" }),
                new PaymentCountry("Türkiye", "Türkei", "Turcja", "터키어", false, Currency.USD, new List<string> { "tr", "tr-TR" }),
                new PaymentCountry("Turkmenistan", "Turkmenistan", "Turkmenistan", "투르크메니스탄", false, Currency.USD, new List<string> { "tk" }),
                new PaymentCountry("Turks and Caicos Islands", "Turks and Caicos Islands", "Wyspy Turks i Caicos", "터크스 케이커스 제도"),
                new PaymentCountry("Tuvalu", "Tuwalu", "Tuvalu", "투발루"),
                new PaymentCountry("U.A.E", "Vereinigte Arabische Emirate", "Zjedn.Emiraty Arabskie", "아랍 에미리트", false, Currency.USD, new List<string> { "ar-AE" }),
                new PaymentCountry(USA_API_NAME, "USA", "Stany Zjedn. Ameryki", "미국", false, Currency.USD, new List<string> { "en", "en-US", "nv" }),
                new PaymentCountry("Uganda", "Uganda", "Uganda", "우간다"),
                new PaymentCountry("Ukraine", "Ukraine", "Ukraina", "우크라이나", false, Currency.USD, new List<string> { "uk", "uk-UA" }),
                new PaymentCountry("United Kingdom", "Großbritannien", "Wielka Brytania", "영국", false, Currency.EUR, new List<string> { "cy", "en-GB", "gd" }),
                new PaymentCountry("Uruguay", "Uruguay", "Urugwaj", "우루과이", false, Currency.USD, new List<string> { "es-UY" }),
                new PaymentCountry("Uzbekistan", "Usbekistan", "Uzbekistan", "우즈베키스탄"),
                new PaymentCountry("Vanuatu", "Vanuatu", "Vanuatu", "바누아투"),
                new PaymentCountry("Vatican City", "Vatikanstadt", "Watykan", "바티칸 시국", false, Currency.EUR, new List<string> { "la" }),
                new PaymentCountry("Venezuela", "Venezuela", "Wenezuela", "베네수엘라", false, Currency.USD, new List<string> { "es-VE" }),
                new PaymentCountry("Vietnam", "Vietnam", "Wietnam", "베트남", false, Currency.USD, new List<string> { "vi", "vi-VN" }),
                new PaymentCountry("Virgin Islands, British", "Britische Jungferninseln", "Wyspy Dziewicze-W.B", "영국령 버진아일랜드"),
                new PaymentCountry("Virgin Islands, U.S.", "Virgin Islands, US", "Wyspy Dziewicze-USA", "미국령 버진아일랜드"),
                new PaymentCountry("Wallis and Futuna", "Wallis und Futuna", "Wallis i Futuna", "월리스푸투나"),
                new PaymentCountry("Western Sahara", "Westsahara", "Sahara Zachodnia", "서부 사하라"),
                new PaymentCountry("Yemen", "Jemen", "Jemen", "예멘", false, Currency.USD, new List<string> { "ar-YE" }),
                new PaymentCountry("Zambia", "Sambia", "Zambia", "잠비아"),
                new PaymentCountry("Zimbabwe", "Simbabwe", "Zimbabwe", "짐바브웨", false, Currency.USD, new List<string> { "en-ZW" }),
            };
        }

        // using the ui text for correct language sorting
        public static void SortByLanguage(string languageID)
        {
            // Sorts the shared list in place with string.CompareTo, which compares by the current
            // culture's rules, applied to the text each country shows for languageID. With
            // "de-DE", for example, Austria is placed by "Österreich" rather than "Austria". The
            // new order changes which entry later first-match lookups hit, and it changes the
            // option indexes that FillDropDown builds.
            AllCountries.Sort((PaymentCountry c1, PaymentCountry c2) => c1.UiText(languageID).CompareTo(c2.UiText(languageID)));
        }

        /// <summary>
        /// Returns the first country, in the current list order, whose Languages contains langCode
        /// ignoring case. For example, "PT-br" finds Brazil and "pt" finds Portugal. A code must
        /// appear in some list as written: "de-CH" finds Switzerland, while a code in no list, such
        /// as "xx", yields the U.S.A entry.
        /// </summary>
        public static PaymentCountry FromLangCode(string langCode)
        {
            // The fallback is remembered during the same scan, so it needs no second pass. It is
            // returned only after the whole list has been checked without a match, and by then the
            // U.S.A entry has been seen whatever the sort order. If the list held no entry named
            // USA_API_NAME, the result would be null.
            PaymentCountry usa = null;
            foreach (var c in AllCountries)
            {
                if (c.ApiName == USA_API_NAME)
                    usa = c;
                // This inner loop needs no null check because both constructors put an empty list
                // in place when none is given.
                foreach (string lang in c.Languages)
                {
                    // Uses the invariant culture with case ignored, so the casing of the device
                    // locale string does not affect the match.
                    if (string.Equals(lang, langCode, System.StringComparison.InvariantCultureIgnoreCase))
                        return c;
                }
            }

            return usa;
        }

        // if not found --> return usa
        public static PaymentCountry FromName(string name)
        {
            // Scans the current list order and returns the first country whose English or German
            // name matches ignoring case, or whose Polish or Korean name matches exactly.
            // "germany" and "DEUTSCHLAND" both find Germany, but "polska" finds nothing and falls
            // back to U.S.A, because only "Polska" is accepted. As in FromLangCode, the fallback
            // is the U.S.A entry picked up during the same pass.
            PaymentCountry usa = null;
            foreach (var c in AllCountries)
            {
                if (c.ApiName == USA_API_NAME)
                    usa = c;
                // Name_en_US is ApiName, so an API name also matches here. If one string were a
                // name of two different countries, the entry that comes earlier in the current
                // order would win.
                if (string.Equals(name, c.Name_en_US, System.StringComparison.InvariantCultureIgnoreCase) || string.Equals(name, c.Name_de_DE, System.StringComparison.InvariantCultureIgnoreCase) || name == c.Name_pl_PL || name == c.Name_ko_KR)
                    return c;
            }

            return usa;
        }

        // if not found --> null
        public static PaymentCountry FromNameNoFallback(string name)
        {
            // Uses the same matching rules as FromName, but a miss returns null instead of the
            // U.S.A entry, so an unknown name can be told apart from a real match.
            foreach (var c in AllCountries)
            {
                if (string.Equals(name, c.Name_en_US, System.StringComparison.InvariantCultureIgnoreCase) || string.Equals(name, c.Name_de_DE, System.StringComparison.InvariantCultureIgnoreCase) || name == c.Name_pl_PL || name == c.Name_ko_KR)
                    return c;
            }

            return null;
        }

        // if not found --> null
        public static PaymentCountry FromAPINameNoFallback(string apiName)
        {
            // Matches only ApiName, ignoring case, and returns null on a miss. For example,
            // "u.s.a" finds the U.S.A entry, but "USA", which is only its German display name,
            // does not.
            foreach (var c in AllCountries)
            {
                if (string.Equals(apiName, c.ApiName, System.StringComparison.InvariantCultureIgnoreCase))
                    return c;
            }

            return null;
        }

        /// <summary>
        /// Chooses the display name by exact, case-sensitive comparison with three locale strings.
        /// Any other value, including "de-AT", "pl" or "en-US", gets the English name, which is
        /// ApiName.
        /// </summary>
        public string UiText(string systemUnityLocale)
        {
            if (systemUnityLocale == "de-DE")
                return Name_de_DE;

            if (systemUnityLocale == "pl-PL")
                return Name_pl_PL;

            if (systemUnityLocale == "ko-KR")
                return Name_ko_KR;

            return Name_en_US;
        }

        // fill dropdown with predetermined countries
        public static void FillDropDown(TMP_Dropdown dd, HA_User userWithLang, PaymentCountry preselectThis)
        {
            // Existing options are removed first, so repeated calls rebuild the dropdown instead
            // of appending to it.
            dd.ClearOptions();
            var options = new List<string>();

            // Find out device language. Use that as sorting layout for country dropdown and as default if no user country is known
            string systemUnityLocale = GlobalConst.GetSystemUnityLocale();
            // The list is sorted before the options are built, so option index i corresponds to
            // AllCountries[i] until the list is sorted again.
            PaymentCountry.SortByLanguage(systemUnityLocale);

            // the country based on the system language
            PaymentCountry localeCountry = FromLangCode(systemUnityLocale);
            // localeCountry is the U.S.A entry whenever the locale string appears in no language
            // list. The value -1 marks each of the three candidate indexes as not found, and the
            // highest-priority one that is found decides the selection below.
            int deviceCountryIndex = -1;
            int userCountryIndex = -1;
            int preselectCountryIndex = -1;
            for (int i = 0; i < AllCountries.Count; i++)
            {
                // The option text uses the same locale as the sort, so the visible names appear in
                // exactly the order the list was sorted.
                PaymentCountry c = AllCountries[i];
                options.Add(c.UiText(systemUnityLocale));

                // Each country is tested against the three candidates in priority order and
                // records only the first one it equals. So when the same country is both
                // preselected and the user's country, only preselectCountryIndex is set; the
                // result is unchanged because preselection wins anyway. These comparisons use the
                // overloaded operators, so a different instance with the same ApiName still
                // counts.
                if (preselectThis != null && preselectThis == c)
                {
                    // options.Count - 1 is the index of the entry just added, which equals i.
                    preselectCountryIndex = options.Count - 1;
                }
                else if (userWithLang != null && userWithLang.userCountry == c)
                {
                    userCountryIndex = options.Count - 1;
                }
                else if (localeCountry == c)
                {
                    deviceCountryIndex = options.Count - 1;
                }
            }

            // The options are added in one call after the loop, so the dropdown's indexes line up
            // with the positions recorded above.
            dd.AddOptions(options);
            // Selection priority is the explicit preselect, then the user's stored country, then
            // the country for the device locale. For example, with preselectThis null, a user
            // country of Poland and locale "de-DE", Poland is selected even though Germany was
            // also found.
            if (preselectCountryIndex != -1)
            {
                dd.value = preselectCountryIndex;
            }
            else if (userCountryIndex != -1)
            {
                dd.value = userCountryIndex;
            }
            else if (deviceCountryIndex != -1)
            {
                dd.value = deviceCountryIndex;
            }
            else
            {
                // Reached only when none of the three candidates matched. That requires
                // localeCountry to be null, which FromLangCode returns only when the list holds no
                // U.S.A entry.
                dd.value = -1;
            }
        }

        /// <summary>
        /// Builds a country from a compact JSON object. "a" is the API name and "d" the German
        /// name, and both are read without a presence check. Missing keys fall back as follows: "p"
        /// and "k" to ApiName, "IsEU" to false, "Currency" to "USD", and "Langs" to an empty list.
        /// </summary>
        public PaymentCountry(JsonData jsonDict)
        {
            ApiName = (string)jsonDict["a"];
            Name_de_DE = (string)jsonDict["d"];

            // Keys.Contains guards each optional field. Each explicit cast expects the stored JSON
            // value to be of the type it is cast to.
            Name_pl_PL = jsonDict.Keys.Contains("p") ? (string)jsonDict["p"] : ApiName;
            Name_ko_KR = jsonDict.Keys.Contains("k") ? (string)jsonDict["k"] : ApiName;

            IsEU = jsonDict.Keys.Contains("IsEU") ? (bool)jsonDict["IsEU"] : false;
            var CurrencyString = jsonDict.Keys.Contains("Currency") ? (string)jsonDict["Currency"] : "USD";
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not a Currency member, for example "usd" instead of "USD". A malformed entry
            // therefore stops construction.
            Currency = (Currency)System.Enum.Parse(typeof(Currency), CurrencyString);
            Languages = new List<string>();
            if (jsonDict.Keys.Contains("Langs"))
            {
                // "Langs" is read as a JSON array by index, and each element is cast to string.
                var jll = jsonDict["Langs"];
                for (int i = 0; i < jll.Count; i++)
                {
                    Languages.Add((string)jll[i]);
                }
            }
        }

        /// <summary>
        /// The parameters share the property names, which is why the body uses this. prefixes. The
        /// defaults give a non-EU, USD country with no language codes.
        /// </summary>
        public PaymentCountry(string ApiName, string Name_de_DE, string Name_pl_PL, string Name_ko_KR, bool IsEU = false, Currency Currency = Currency.USD, List<string> Languages = null)
        {
            this.ApiName = ApiName;
            this.Name_de_DE = Name_de_DE;
            this.Name_pl_PL = Name_pl_PL;
            this.Name_ko_KR = Name_ko_KR;
            this.IsEU = IsEU;
            this.Currency = Currency;
            // A null list is replaced by a new empty one so that lookups can iterate without null
            // checks. A non-null argument is stored as the same list object.
            this.Languages = Languages == null ? new List<string>() : Languages;
        }

        /// <summary>
        /// Equality depends on ApiName alone, compared ordinally; all other fields are ignored. A
        /// JSON-built country therefore equals the list entry with the same API name even if its
        /// names or currency differ. The exact-type check means a subclass instance never equals a
        /// base instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            var t = (PaymentCountry)obj;
            return ApiName == t.ApiName;
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, so equal countries hash alike in
        /// dictionaries and sets. It needs ApiName to be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return ApiName.GetHashCode();
        }

        /// <summary>
        /// Uses `is null` rather than `== null`, because == would call this operator again and
        /// recurse.
        /// </summary>
        public static bool operator ==(PaymentCountry a, PaymentCountry b)
        {
            if (a is null && b is null)
                return true;

            // Only one is null:
            if (a is null || b is null)
                return false;

            return a.ApiName == b.ApiName;
        }

        /// <summary>
        /// Returns the opposite of operator == in every case: true when exactly one side is null,
        /// false when both are null, and otherwise the ordinal inequality of the two ApiName
        /// strings.
        /// </summary>
        public static bool operator !=(PaymentCountry a, PaymentCountry b)
        {
            if ((a is null) != (b is null))
                return true;

            // Both are null:
            if (a is null || b is null)
                return false;

            return a.ApiName != b.ApiName;
        }
    }
}
