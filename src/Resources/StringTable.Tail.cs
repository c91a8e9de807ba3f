/*
 * Returns table strings by fixed index, one static getter per entry from 4732 to 4965. A getter
 * hands back the Cache slot of its index when that slot holds a string. Only when the slot is null
 * does it call DecodeString with the index and the entry's offset and length. The entries lie end
 * to end from 125874 up to 129152, 129152 − 125874 = 3278 characters in all. Callers reach an
 * entry only through the getter's numbered name.
 */
namespace Resources
{
    internal partial class StringTable
    {
        /// <summary>
        /// Each getter returns Cache[n] when it is non-null and calls DecodeString(n, offset,
        /// length) only on a null slot. The number passed to DecodeString must equal the Cache
        /// index, or a miss would decode a different entry than the slot that was checked.
        /// </summary>
        public static string GetString4732()
{
    // Entries sit back to back, so offset plus length gives the next getter's offset: 125874 + 13
    // = 125887, the offset used for 4733.
    return Cache[4732] ?? DecodeString(4732, 125874, 13);
}

/// <summary>
/// ?? evaluates its right side only when the left is null, so a filled slot costs one array read
/// and DecodeString is not called. 125887 + 14 = 125901 starts 4734.
/// </summary>
public static string GetString4733()
{
    return Cache[4733] ?? DecodeString(4733, 125887, 14);
}

public static string GetString4734()
{
    // The index appears in the method name, as the Cache subscript and as DecodeString's first
    // argument; all three must change together, or callers asking for 4734 by name would get
    // another entry.
    return Cache[4734] ?? DecodeString(4734, 125901, 5);
}

/// <summary>
/// The 50-character entry ends at 125906 + 50 = 125956, where 4736 begins.
/// </summary>
public static string GetString4735()
{
    return Cache[4735] ?? DecodeString(4735, 125906, 50);
}

/// <summary>
/// 125956 + 10 = 125966, where 4737 starts.
/// </summary>
public static string GetString4736()
{
    return Cache[4736] ?? DecodeString(4736, 125956, 10);
}

/// <summary>
/// 4737 and 4738 are both 4 long: 125966 + 4 = 125970 and 125970 + 4 = 125974, so equal lengths
/// step the offset by the same amount each time.
/// </summary>
public static string GetString4737()
{
    return Cache[4737] ?? DecodeString(4737, 125966, 4);
}

public static string GetString4738()
{
    return Cache[4738] ?? DecodeString(4738, 125970, 4);
}

public static string GetString4739()
{
    return Cache[4739] ?? DecodeString(4739, 125974, 6);
}

/// <summary>
/// 125980 + 5 = 125985 for 4741, and 4741's 19 characters then carry it to 126004.
/// </summary>
public static string GetString4740()
{
    return Cache[4740] ?? DecodeString(4740, 125980, 5);
}

public static string GetString4741()
{
    return Cache[4741] ?? DecodeString(4741, 125985, 19);
}

public static string GetString4742()
{
    return Cache[4742] ?? DecodeString(4742, 126004, 11);
}

/// <summary>
/// 126015 + 13 = 126028, the offset at which 4744 starts.
/// </summary>
public static string GetString4743()
{
    return Cache[4743] ?? DecodeString(4743, 126015, 13);
}

/// <summary>
/// 126028 + 30 = 126058 is the offset of 4745. Changing one length without moving every later
/// offset by the same amount would make each following entry start in the wrong place.
/// </summary>
public static string GetString4744()
{
    return Cache[4744] ?? DecodeString(4744, 126028, 30);
}

public static string GetString4745()
{
    return Cache[4745] ?? DecodeString(4745, 126058, 5);
}

/// <summary>
/// 126063 + 18 = 126081 for 4747.
/// </summary>
public static string GetString4746()
{
    return Cache[4746] ?? DecodeString(4746, 126063, 18);
}

public static string GetString4747()
{
    return Cache[4747] ?? DecodeString(4747, 126081, 10);
}

public static string GetString4748()
{
    return Cache[4748] ?? DecodeString(4748, 126091, 7);
}

public static string GetString4749()
{
    return Cache[4749] ?? DecodeString(4749, 126098, 13);
}

/// <summary>
/// A 3-character entry: 126111 + 3 = 126114 for 4751, then 4 more reach 126118 for 4752.
/// </summary>
public static string GetString4750()
{
    return Cache[4750] ?? DecodeString(4750, 126111, 3);
}

public static string GetString4751()
{
    return Cache[4751] ?? DecodeString(4751, 126114, 4);
}

public static string GetString4752()
{
    return Cache[4752] ?? DecodeString(4752, 126118, 13);
}

/// <summary>
/// 4752 and 4753 are 13 each, 126118 to 126131 to 126144, where 4754 starts.
/// </summary>
public static string GetString4753()
{
    return Cache[4753] ?? DecodeString(4753, 126131, 13);
}

/// <summary>
/// The 57-character entry ends at 126144 + 57 = 126201, the start of 4755.
/// </summary>
public static string GetString4754()
{
    return Cache[4754] ?? DecodeString(4754, 126144, 57);
}

public static string GetString4755()
{
    return Cache[4755] ?? DecodeString(4755, 126201, 6);
}

public static string GetString4756()
{
    return Cache[4756] ?? DecodeString(4756, 126207, 11);
}

public static string GetString4757()
{
    // 126218 + 26 = 126244 for 4758.
    return Cache[4757] ?? DecodeString(4757, 126218, 26);
}

public static string GetString4758()
{
    return Cache[4758] ?? DecodeString(4758, 126244, 7);
}

public static string GetString4759()
{
    return Cache[4759] ?? DecodeString(4759, 126251, 14);
}

public static string GetString4760()
{
    return Cache[4760] ?? DecodeString(4760, 126265, 21);
}

public static string GetString4761()
{
    return Cache[4761] ?? DecodeString(4761, 126286, 3);
}

/// <summary>
/// 126289 + 12 = 126301; 4763 and 4764 then take 16 each, reaching 126333.
/// </summary>
public static string GetString4762()
{
    return Cache[4762] ?? DecodeString(4762, 126289, 12);
}

public static string GetString4763()
{
    return Cache[4763] ?? DecodeString(4763, 126301, 16);
}

public static string GetString4764()
{
    return Cache[4764] ?? DecodeString(4764, 126317, 16);
}

public static string GetString4765()
{
    return Cache[4765] ?? DecodeString(4765, 126333, 20);
}

public static string GetString4766()
{
    return Cache[4766] ?? DecodeString(4766, 126353, 11);
}

/// <summary>
/// 4766 and 4767 are 11 each: 126353 to 126364 to 126375, the start of 4768.
/// </summary>
public static string GetString4767()
{
    return Cache[4767] ?? DecodeString(4767, 126364, 11);
}

/// <summary>
/// 126375 + 29 = 126404 for 4769.
/// </summary>
public static string GetString4768()
{
    return Cache[4768] ?? DecodeString(4768, 126375, 29);
}

public static string GetString4769()
{
    return Cache[4769] ?? DecodeString(4769, 126404, 14);
}

public static string GetString4770()
{
    return Cache[4770] ?? DecodeString(4770, 126418, 9);
}

public static string GetString4771()
{
    return Cache[4771] ?? DecodeString(4771, 126427, 15);
}

public static string GetString4772()
{
    return Cache[4772] ?? DecodeString(4772, 126442, 11);
}

/// <summary>
/// 4773, 4774 and 4775 are 12 each, 36 together: 126453 + 36 = 126489, the offset of 4776.
/// </summary>
public static string GetString4773()
{
    return Cache[4773] ?? DecodeString(4773, 126453, 12);
}

public static string GetString4774()
{
    return Cache[4774] ?? DecodeString(4774, 126465, 12);
}

public static string GetString4775()
{
    return Cache[4775] ?? DecodeString(4775, 126477, 12);
}

/// <summary>
/// 126489 + 39 = 126528 gives the offset of 4777.
/// </summary>
public static string GetString4776()
{
    return Cache[4776] ?? DecodeString(4776, 126489, 39);
}

/// <summary>
/// 126528 + 12 = 126540, where the 2-character 4778 starts.
/// </summary>
public static string GetString4777()
{
    return Cache[4777] ?? DecodeString(4777, 126528, 12);
}

/// <summary>
/// Short entries follow the same rule: 126540 + 2 = 126542 for 4779.
/// </summary>
public static string GetString4778()
{
    return Cache[4778] ?? DecodeString(4778, 126540, 2);
}

public static string GetString4779()
{
    return Cache[4779] ?? DecodeString(4779, 126542, 12);
}

/// <summary>
/// 4779 and 4780 are both 12: 126542 + 24 = 126566 for 4781.
/// </summary>
public static string GetString4780()
{
    return Cache[4780] ?? DecodeString(4780, 126554, 12);
}

public static string GetString4781()
{
    return Cache[4781] ?? DecodeString(4781, 126566, 6);
}

public static string GetString4782()
{
    return Cache[4782] ?? DecodeString(4782, 126572, 17);
}

public static string GetString4783()
{
    return Cache[4783] ?? DecodeString(4783, 126589, 7);
}

public static string GetString4784()
{
    return Cache[4784] ?? DecodeString(4784, 126596, 14);
}

/// <summary>
/// 126610 + 41 = 126651 for 4786.
/// </summary>
public static string GetString4785()
{
    return Cache[4785] ?? DecodeString(4785, 126610, 41);
}

public static string GetString4786()
{
    return Cache[4786] ?? DecodeString(4786, 126651, 7);
}

public static string GetString4787()
{
    return Cache[4787] ?? DecodeString(4787, 126658, 9);
}

public static string GetString4788()
{
    return Cache[4788] ?? DecodeString(4788, 126667, 19);
}

public static string GetString4789()
{
    return Cache[4789] ?? DecodeString(4789, 126686, 5);
}

/// <summary>
/// 4790 to 4793 are four 9-character entries, 36 in all: 126691 + 36 = 126727, the offset of 4794.
/// </summary>
public static string GetString4790()
{
    return Cache[4790] ?? DecodeString(4790, 126691, 9);
}

public static string GetString4791()
{
    return Cache[4791] ?? DecodeString(4791, 126700, 9);
}

public static string GetString4792()
{
    return Cache[4792] ?? DecodeString(4792, 126709, 9);
}

public static string GetString4793()
{
    return Cache[4793] ?? DecodeString(4793, 126718, 9);
}

public static string GetString4794()
{
    return Cache[4794] ?? DecodeString(4794, 126727, 7);
}

public static string GetString4795()
{
    return Cache[4795] ?? DecodeString(4795, 126734, 3);
}

public static string GetString4796()
{
    return Cache[4796] ?? DecodeString(4796, 126737, 6);
}

public static string GetString4797()
{
    return Cache[4797] ?? DecodeString(4797, 126743, 7);
}

/// <summary>
/// 4798 and 4799 are 14 each: 126750 + 28 = 126778 for 4800.
/// </summary>
public static string GetString4798()
{
    return Cache[4798] ?? DecodeString(4798, 126750, 14);
}

public static string GetString4799()
{
    return Cache[4799] ?? DecodeString(4799, 126764, 14);
}

public static string GetString4800()
{
    return Cache[4800] ?? DecodeString(4800, 126778, 6);
}

/// <summary>
/// 126784 + 35 = 126819, and 4802's 22 then reach 126841.
/// </summary>
public static string GetString4801()
{
    return Cache[4801] ?? DecodeString(4801, 126784, 35);
}

public static string GetString4802()
{
    return Cache[4802] ?? DecodeString(4802, 126819, 22);
}

/// <summary>
/// 126841 + 45 = 126886, the offset of 4804.
/// </summary>
public static string GetString4803()
{
    return Cache[4803] ?? DecodeString(4803, 126841, 45);
}

public static string GetString4804()
{
    return Cache[4804] ?? DecodeString(4804, 126886, 8);
}

public static string GetString4805()
{
    return Cache[4805] ?? DecodeString(4805, 126894, 7);
}

public static string GetString4806()
{
    return Cache[4806] ?? DecodeString(4806, 126901, 12);
}

public static string GetString4807()
{
    return Cache[4807] ?? DecodeString(4807, 126913, 9);
}

/// <summary>
/// 4808 and 4809 are 5 each: 126922 + 10 = 126932 for 4810.
/// </summary>
public static string GetString4808()
{
    return Cache[4808] ?? DecodeString(4808, 126922, 5);
}

public static string GetString4809()
{
    return Cache[4809] ?? DecodeString(4809, 126927, 5);
}

public static string GetString4810()
{
    return Cache[4810] ?? DecodeString(4810, 126932, 12);
}

public static string GetString4811()
{
    return Cache[4811] ?? DecodeString(4811, 126944, 7);
}

/// <summary>
/// 126951 + 11 = 126962, the start of 4813.
/// </summary>
public static string GetString4812()
{
    return Cache[4812] ?? DecodeString(4812, 126951, 11);
}

/// <summary>
/// At 93 characters this is the longest entry here; 126962 + 93 = 127055 starts 4814.
/// </summary>
public static string GetString4813()
{
    return Cache[4813] ?? DecodeString(4813, 126962, 93);
}

/// <summary>
/// The twelve entries 4814 to 4825 fill 127055 up to 127183, 128 characters, ending where 4826
/// starts.
/// </summary>
public static string GetString4814()
{
    return Cache[4814] ?? DecodeString(4814, 127055, 8);
}

public static string GetString4815()
{
    return Cache[4815] ?? DecodeString(4815, 127063, 10);
}

public static string GetString4816()
{
    return Cache[4816] ?? DecodeString(4816, 127073, 16);
}

public static string GetString4817()
{
    return Cache[4817] ?? DecodeString(4817, 127089, 13);
}

public static string GetString4818()
{
    return Cache[4818] ?? DecodeString(4818, 127102, 15);
}

public static string GetString4819()
{
    return Cache[4819] ?? DecodeString(4819, 127117, 7);
}

/// <summary>
/// A 2-character entry: 127124 + 2 = 127126 for 4821.
/// </summary>
public static string GetString4820()
{
    return Cache[4820] ?? DecodeString(4820, 127124, 2);
}

public static string GetString4821()
{
    return Cache[4821] ?? DecodeString(4821, 127126, 7);
}

public static string GetString4822()
{
    return Cache[4822] ?? DecodeString(4822, 127133, 10);
}

public static string GetString4823()
{
    return Cache[4823] ?? DecodeString(4823, 127143, 21);
}

public static string GetString4824()
{
    return Cache[4824] ?? DecodeString(4824, 127164, 10);
}

public static string GetString4825()
{
    return Cache[4825] ?? DecodeString(4825, 127174, 9);
}

/// <summary>
/// A length of 1 still advances the offset by one: 127183 + 1 = 127184 for 4827.
/// </summary>
public static string GetString4826()
{
    return Cache[4826] ?? DecodeString(4826, 127183, 1);
}

/// <summary>
/// 127184 + 5 = 127189 for 4828, and 16 more reach 127205 for 4829.
/// </summary>
public static string GetString4827()
{
    return Cache[4827] ?? DecodeString(4827, 127184, 5);
}

public static string GetString4828()
{
    return Cache[4828] ?? DecodeString(4828, 127189, 16);
}

public static string GetString4829()
{
    return Cache[4829] ?? DecodeString(4829, 127205, 4);
}

public static string GetString4830()
{
    return Cache[4830] ?? DecodeString(4830, 127209, 7);
}

/// <summary>
/// Another single-character entry; 127216 + 1 = 127217 for 4832.
/// </summary>
public static string GetString4831()
{
    return Cache[4831] ?? DecodeString(4831, 127216, 1);
}

public static string GetString4832()
{
    return Cache[4832] ?? DecodeString(4832, 127217, 10);
}

public static string GetString4833()
{
    return Cache[4833] ?? DecodeString(4833, 127227, 8);
}

public static string GetString4834()
{
    return Cache[4834] ?? DecodeString(4834, 127235, 11);
}

public static string GetString4835()
{
    return Cache[4835] ?? DecodeString(4835, 127246, 6);
}

public static string GetString4836()
{
    return Cache[4836] ?? DecodeString(4836, 127252, 8);
}

public static string GetString4837()
{
    return Cache[4837] ?? DecodeString(4837, 127260, 11);
}

/// <summary>
/// 127271 + 23 = 127294 for 4839.
/// </summary>
public static string GetString4838()
{
    return Cache[4838] ?? DecodeString(4838, 127271, 23);
}

public static string GetString4839()
{
    return Cache[4839] ?? DecodeString(4839, 127294, 3);
}

/// <summary>
/// 127297 + 35 = 127332, and 4841's 28 reach 127360.
/// </summary>
public static string GetString4840()
{
    return Cache[4840] ?? DecodeString(4840, 127297, 35);
}

public static string GetString4841()
{
    return Cache[4841] ?? DecodeString(4841, 127332, 28);
}

/// <summary>
/// 127360 + 1 = 127361 gives the offset of 4843.
/// </summary>
public static string GetString4842()
{
    return Cache[4842] ?? DecodeString(4842, 127360, 1);
}

/// <summary>
/// 127361 + 40 = 127401 for 4844.
/// </summary>
public static string GetString4843()
{
    return Cache[4843] ?? DecodeString(4843, 127361, 40);
}

public static string GetString4844()
{
    return Cache[4844] ?? DecodeString(4844, 127401, 23);
}

public static string GetString4845()
{
    return Cache[4845] ?? DecodeString(4845, 127424, 5);
}

public static string GetString4846()
{
    return Cache[4846] ?? DecodeString(4846, 127429, 11);
}

public static string GetString4847()
{
    return Cache[4847] ?? DecodeString(4847, 127440, 22);
}

public static string GetString4848()
{
    return Cache[4848] ?? DecodeString(4848, 127462, 9);
}

public static string GetString4849()
{
    return Cache[4849] ?? DecodeString(4849, 127471, 8);
}

public static string GetString4850()
{
    return Cache[4850] ?? DecodeString(4850, 127479, 18);
}

/// <summary>
/// 127497 + 30 = 127527, then 24 more for 4852 reach 127551.
/// </summary>
public static string GetString4851()
{
    return Cache[4851] ?? DecodeString(4851, 127497, 30);
}

public static string GetString4852()
{
    return Cache[4852] ?? DecodeString(4852, 127527, 24);
}

public static string GetString4853()
{
    return Cache[4853] ?? DecodeString(4853, 127551, 2);
}

public static string GetString4854()
{
    return Cache[4854] ?? DecodeString(4854, 127553, 15);
}

public static string GetString4855()
{
    return Cache[4855] ?? DecodeString(4855, 127568, 3);
}

/// <summary>
/// 4856 is 2 long and 4857 and 4858 are 5 each: 127571 + 2 + 5 + 5 = 127583, the offset of 4859.
/// </summary>
public static string GetString4856()
{
    return Cache[4856] ?? DecodeString(4856, 127571, 2);
}

public static string GetString4857()
{
    return Cache[4857] ?? DecodeString(4857, 127573, 5);
}

public static string GetString4858()
{
    return Cache[4858] ?? DecodeString(4858, 127578, 5);
}

public static string GetString4859()
{
    return Cache[4859] ?? DecodeString(4859, 127583, 6);
}

public static string GetString4860()
{
    return Cache[4860] ?? DecodeString(4860, 127589, 3);
}

/// <summary>
/// 127592 + 49 = 127641, the start of 4862.
/// </summary>
public static string GetString4861()
{
    return Cache[4861] ?? DecodeString(4861, 127592, 49);
}

public static string GetString4862()
{
    return Cache[4862] ?? DecodeString(4862, 127641, 26);
}

public static string GetString4863()
{
    return Cache[4863] ?? DecodeString(4863, 127667, 14);
}

/// <summary>
/// 127681 + 27 = 127708; 4865 then takes 26, reaching 127734.
/// </summary>
public static string GetString4864()
{
    return Cache[4864] ?? DecodeString(4864, 127681, 27);
}

public static string GetString4865()
{
    return Cache[4865] ?? DecodeString(4865, 127708, 26);
}

public static string GetString4866()
{
    return Cache[4866] ?? DecodeString(4866, 127734, 10);
}

public static string GetString4867()
{
    return Cache[4867] ?? DecodeString(4867, 127744, 14);
}

public static string GetString4868()
{
    return Cache[4868] ?? DecodeString(4868, 127758, 6);
}

public static string GetString4869()
{
    return Cache[4869] ?? DecodeString(4869, 127764, 14);
}

/// <summary>
/// 127778 + 30 = 127808 for 4871.
/// </summary>
public static string GetString4870()
{
    return Cache[4870] ?? DecodeString(4870, 127778, 30);
}

public static string GetString4871()
{
    return Cache[4871] ?? DecodeString(4871, 127808, 7);
}

public static string GetString4872()
{
    return Cache[4872] ?? DecodeString(4872, 127815, 6);
}

public static string GetString4873()
{
    return Cache[4873] ?? DecodeString(4873, 127821, 9);
}

public static string GetString4874()
{
    return Cache[4874] ?? DecodeString(4874, 127830, 12);
}

public static string GetString4875()
{
    return Cache[4875] ?? DecodeString(4875, 127842, 11);
}

/// <summary>
/// 127853 + 10 = 127863 for 4877.
/// </summary>
public static string GetString4876()
{
    return Cache[4876] ?? DecodeString(4876, 127853, 10);
}

public static string GetString4877()
{
    return Cache[4877] ?? DecodeString(4877, 127863, 7);
}

public static string GetString4878()
{
    return Cache[4878] ?? DecodeString(4878, 127870, 11);
}

public static string GetString4879()
{
    return Cache[4879] ?? DecodeString(4879, 127881, 14);
}

public static string GetString4880()
{
    return Cache[4880] ?? DecodeString(4880, 127895, 13);
}

/// <summary>
/// 127908 + 31 = 127939 for 4882.
/// </summary>
public static string GetString4881()
{
    return Cache[4881] ?? DecodeString(4881, 127908, 31);
}

public static string GetString4882()
{
    return Cache[4882] ?? DecodeString(4882, 127939, 14);
}

public static string GetString4883()
{
    return Cache[4883] ?? DecodeString(4883, 127953, 4);
}

public static string GetString4884()
{
    return Cache[4884] ?? DecodeString(4884, 127957, 8);
}

public static string GetString4885()
{
    return Cache[4885] ?? DecodeString(4885, 127965, 5);
}

public static string GetString4886()
{
    return Cache[4886] ?? DecodeString(4886, 127970, 8);
}

public static string GetString4887()
{
    return Cache[4887] ?? DecodeString(4887, 127978, 7);
}

public static string GetString4888()
{
    return Cache[4888] ?? DecodeString(4888, 127985, 6);
}

/// <summary>
/// 127991 + 16 = 128007 for 4890.
/// </summary>
public static string GetString4889()
{
    return Cache[4889] ?? DecodeString(4889, 127991, 16);
}

public static string GetString4890()
{
    return Cache[4890] ?? DecodeString(4890, 128007, 14);
}

public static string GetString4891()
{
    return Cache[4891] ?? DecodeString(4891, 128021, 6);
}

public static string GetString4892()
{
    return Cache[4892] ?? DecodeString(4892, 128027, 14);
}

/// <summary>
/// 128041 + 10 = 128051 for 4894.
/// </summary>
public static string GetString4893()
{
    return Cache[4893] ?? DecodeString(4893, 128041, 10);
}

public static string GetString4894()
{
    return Cache[4894] ?? DecodeString(4894, 128051, 11);
}

public static string GetString4895()
{
    return Cache[4895] ?? DecodeString(4895, 128062, 6);
}

public static string GetString4896()
{
    return Cache[4896] ?? DecodeString(4896, 128068, 10);
}

public static string GetString4897()
{
    return Cache[4897] ?? DecodeString(4897, 128078, 8);
}

public static string GetString4898()
{
    return Cache[4898] ?? DecodeString(4898, 128086, 6);
}

/// <summary>
/// 128092 + 4 = 128096, where 4900 starts.
/// </summary>
public static string GetString4899()
{
    return Cache[4899] ?? DecodeString(4899, 128092, 4);
}

/// <summary>
/// Two neighbours of equal length (4900 and 4901, 13 each) still get distinct offsets, 128096 and
/// 128109.
/// </summary>
public static string GetString4900()
{
    return Cache[4900] ?? DecodeString(4900, 128096, 13);
}

public static string GetString4901()
{
    return Cache[4901] ?? DecodeString(4901, 128109, 13);
}

public static string GetString4902()
{
    return Cache[4902] ?? DecodeString(4902, 128122, 4);
}

public static string GetString4903()
{
    return Cache[4903] ?? DecodeString(4903, 128126, 16);
}

public static string GetString4904()
{
    return Cache[4904] ?? DecodeString(4904, 128142, 8);
}

/// <summary>
/// 128150 + 17 = 128167; 4906 and 4907 then take 7 each, reaching 128181.
/// </summary>
public static string GetString4905()
{
    return Cache[4905] ?? DecodeString(4905, 128150, 17);
}

public static string GetString4906()
{
    return Cache[4906] ?? DecodeString(4906, 128167, 7);
}

public static string GetString4907()
{
    return Cache[4907] ?? DecodeString(4907, 128174, 7);
}

public static string GetString4908()
{
    return Cache[4908] ?? DecodeString(4908, 128181, 3);
}

public static string GetString4909()
{
    return Cache[4909] ?? DecodeString(4909, 128184, 10);
}

public static string GetString4910()
{
    return Cache[4910] ?? DecodeString(4910, 128194, 7);
}

public static string GetString4911()
{
    return Cache[4911] ?? DecodeString(4911, 128201, 5);
}

/// <summary>
/// 128206 + 26 = 128232 for 4913.
/// </summary>
public static string GetString4912()
{
    return Cache[4912] ?? DecodeString(4912, 128206, 26);
}

public static string GetString4913()
{
    return Cache[4913] ?? DecodeString(4913, 128232, 9);
}

public static string GetString4914()
{
    return Cache[4914] ?? DecodeString(4914, 128241, 4);
}

public static string GetString4915()
{
    return Cache[4915] ?? DecodeString(4915, 128245, 5);
}

public static string GetString4916()
{
    return Cache[4916] ?? DecodeString(4916, 128250, 6);
}

/// <summary>
/// A 2-character entry: 128256 + 2 = 128258 for 4918. No length in this run is below 1, so every
/// getter has an offset of its own.
/// </summary>
public static string GetString4917()
{
    return Cache[4917] ?? DecodeString(4917, 128256, 2);
}

public static string GetString4918()
{
    return Cache[4918] ?? DecodeString(4918, 128258, 16);
}

public static string GetString4919()
{
    return Cache[4919] ?? DecodeString(4919, 128274, 10);
}

public static string GetString4920()
{
    return Cache[4920] ?? DecodeString(4920, 128284, 6);
}

public static string GetString4921()
{
    return Cache[4921] ?? DecodeString(4921, 128290, 8);
}

/// <summary>
/// 128298 + 14 = 128312, then 16 for 4923 reach 128328.
/// </summary>
public static string GetString4922()
{
    return Cache[4922] ?? DecodeString(4922, 128298, 14);
}

public static string GetString4923()
{
    return Cache[4923] ?? DecodeString(4923, 128312, 16);
}

public static string GetString4924()
{
    return Cache[4924] ?? DecodeString(4924, 128328, 9);
}

public static string GetString4925()
{
    return Cache[4925] ?? DecodeString(4925, 128337, 17);
}

public static string GetString4926()
{
    return Cache[4926] ?? DecodeString(4926, 128354, 12);
}

public static string GetString4927()
{
    return Cache[4927] ?? DecodeString(4927, 128366, 3);
}

/// <summary>
/// 4928 and 4929 take 37 and 31: 128369 + 68 = 128437, the offset of 4930.
/// </summary>
public static string GetString4928()
{
    return Cache[4928] ?? DecodeString(4928, 128369, 37);
}

public static string GetString4929()
{
    return Cache[4929] ?? DecodeString(4929, 128406, 31);
}

public static string GetString4930()
{
    return Cache[4930] ?? DecodeString(4930, 128437, 8);
}

public static string GetString4931()
{
    return Cache[4931] ?? DecodeString(4931, 128445, 12);
}

public static string GetString4932()
{
    return Cache[4932] ?? DecodeString(4932, 128457, 7);
}

/// <summary>
/// 4933 and 4934 are 4 each: 128464 + 8 = 128472 for 4935.
/// </summary>
public static string GetString4933()
{
    return Cache[4933] ?? DecodeString(4933, 128464, 4);
}

public static string GetString4934()
{
    return Cache[4934] ?? DecodeString(4934, 128468, 4);
}

public static string GetString4935()
{
    return Cache[4935] ?? DecodeString(4935, 128472, 7);
}

public static string GetString4936()
{
    return Cache[4936] ?? DecodeString(4936, 128479, 4);
}

/// <summary>
/// 128483 + 20 = 128503, the offset of 4938.
/// </summary>
public static string GetString4937()
{
    return Cache[4937] ?? DecodeString(4937, 128483, 20);
}

/// <summary>
/// 128503 + 41 = 128544 for 4939.
/// </summary>
public static string GetString4938()
{
    return Cache[4938] ?? DecodeString(4938, 128503, 41);
}

/// <summary>
/// 4939, 4940 and 4941 are 7 each: 128544 + 21 = 128565 for 4942.
/// </summary>
public static string GetString4939()
{
    return Cache[4939] ?? DecodeString(4939, 128544, 7);
}

public static string GetString4940()
{
    return Cache[4940] ?? DecodeString(4940, 128551, 7);
}

public static string GetString4941()
{
    return Cache[4941] ?? DecodeString(4941, 128558, 7);
}

public static string GetString4942()
{
    return Cache[4942] ?? DecodeString(4942, 128565, 19);
}

public static string GetString4943()
{
    return Cache[4943] ?? DecodeString(4943, 128584, 6);
}

public static string GetString4944()
{
    return Cache[4944] ?? DecodeString(4944, 128590, 10);
}

public static string GetString4945()
{
    return Cache[4945] ?? DecodeString(4945, 128600, 13);
}

/// <summary>
/// 128613 + 31 = 128644 for 4947.
/// </summary>
public static string GetString4946()
{
    return Cache[4946] ?? DecodeString(4946, 128613, 31);
}

public static string GetString4947()
{
    return Cache[4947] ?? DecodeString(4947, 128644, 10);
}

public static string GetString4948()
{
    return Cache[4948] ?? DecodeString(4948, 128654, 5);
}

public static string GetString4949()
{
    return Cache[4949] ?? DecodeString(4949, 128659, 4);
}

public static string GetString4950()
{
    return Cache[4950] ?? DecodeString(4950, 128663, 14);
}

/// <summary>
/// 128677 + 10 = 128687, the first of the four long entries.
/// </summary>
public static string GetString4951()
{
    return Cache[4951] ?? DecodeString(4951, 128677, 10);
}

/// <summary>
/// The four entries 4952 to 4955 are long, 48 + 51 + 71 + 64 = 234 characters together, spanning
/// 128687 up to 128921 where 4956 begins.
/// </summary>
public static string GetString4952()
{
    return Cache[4952] ?? DecodeString(4952, 128687, 48);
}

/// <summary>
/// 128735 + 51 = 128786 for 4954, and 4954's 71 reach 128857 for 4955.
/// </summary>
public static string GetString4953()
{
    return Cache[4953] ?? DecodeString(4953, 128735, 51);
}

public static string GetString4954()
{
    return Cache[4954] ?? DecodeString(4954, 128786, 71);
}

public static string GetString4955()
{
    return Cache[4955] ?? DecodeString(4955, 128857, 64);
}

/// <summary>
/// 128921 + 2 = 128923 for 4957.
/// </summary>
public static string GetString4956()
{
    return Cache[4956] ?? DecodeString(4956, 128921, 2);
}

public static string GetString4957()
{
    return Cache[4957] ?? DecodeString(4957, 128923, 26);
}

public static string GetString4958()
{
    return Cache[4958] ?? DecodeString(4958, 128949, 12);
}

/// <summary>
/// 128961 + 21 = 128982, then 16 for 4960 reach 128998.
/// </summary>
public static string GetString4959()
{
    return Cache[4959] ?? DecodeString(4959, 128961, 21);
}

public static string GetString4960()
{
    return Cache[4960] ?? DecodeString(4960, 128982, 16);
}

/// <summary>
/// 128998 + 65 = 129063, the offset of 4962.
/// </summary>
public static string GetString4961()
{
    return Cache[4961] ?? DecodeString(4961, 128998, 65);
}

/// <summary>
/// 129063 + 56 = 129119 for 4963.
/// </summary>
public static string GetString4962()
{
    return Cache[4962] ?? DecodeString(4962, 129063, 56);
}

public static string GetString4963()
{
    return Cache[4963] ?? DecodeString(4963, 129119, 12);
}

/// <summary>
/// 129131 + 10 = 129141, the offset of the last getter, 4965.
/// </summary>
public static string GetString4964()
{
    return Cache[4964] ?? DecodeString(4964, 129131, 10);
}

/// <summary>
/// Last getter of the run 4732 to 4965, which is 234 getters with no gaps; its entry ends at 129141
/// + 11 = 129152. Cache must accept index 4965, so as an array it needs at least 4966 slots.
/// </summary>
public static string GetString4965()
{
    // A getter added after this one would take offset 129152 and index 4966, and Cache would then
    // need at least 4967 slots.
    return Cache[4965] ?? DecodeString(4965, 129141, 11);
}
    }
}
