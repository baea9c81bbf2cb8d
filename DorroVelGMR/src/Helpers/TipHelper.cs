/*
 * Keeps a static list of tips sorted by Order and hands them out in turn, wrapping to the first
 * after the last. RegisterTips must be called with a non-empty list before GetNextTip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVel.GMR.Api;
using DorroVel.GMR.Dto;

namespace DorroVel.GMR.Helpers
{
    internal class TipHelper
    {
        private static byte _tipIndex;
        private static List<TipDto> _tips;

        static TipHelper()
        {
        }

        internal static void RegisterTips(List<TipDto> tips)
        {
            _tips = tips.OrderBy(t => t.Order).ToList();
        }

        internal static TipDto GetNextTip()
        {
            TipDto nextTip = _tips[_tipIndex];
            _tipIndex++;

            // For example, with 3 tips the index runs 0, 1, 2 and then returns to 0.
            if (_tipIndex >= _tips.Count)
                _tipIndex = 0;

            return nextTip;
        }
    }
}
