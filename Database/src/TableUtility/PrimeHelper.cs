/*
 * Precomputes a fixed number of integers by trial division and hands them out in a repeating
 * cycle.
 */
using System;

namespace Database.TableUtility
{
    public class PrimeHelper
    {
        private int[] _Primes;
        private int _Counter;

        public PrimeHelper(int primecount)
        {
            CalcPrimes(primecount);
        }

        /// <summary>
        /// After the last stored value the counter wraps, so with three values the fourth call
        /// returns the first again.
        /// </summary>
        public int NextPrime()
        {
            if (_Counter >= _Primes.Length)
                _Counter = 0;

            return _Primes[_Counter++];
        }

        public void Reset()
        {
            _Counter = 0;
        }

        private void CalcPrimes(int amount)
        {
            _Primes = new int[amount];

            int x = 2;
            for (int i = 0; i < amount;)
            {
                bool isPrime = true;
                // A number is kept when no j from 2 while j < sqrt(x)+1 divides it; x rises by one
                // until amount values are stored.
                for (int j = 2; j < Math.Sqrt(x) + 1; j++)
                    if (x % j == 0)
                    {
                        isPrime = false;
                        break;
                    }

                if (isPrime)
                {
                    _Primes[i] = x;
                    i++;
                }

                x++;
            }
        }
    }
}
